/*
 * Destroys its object on Start unless running on Android or iOS, so it is removed in the editor
 * too.
 */
using UnityEngine;

public class MobileOnly : MonoBehaviour
{
    private void Start()
    {
        if (Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer) return;
        
        Destroy(gameObject);
    }
}
