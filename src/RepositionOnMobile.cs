/*
 * On Android and iOS only, pins its RectTransform's anchors to the parent's top-left corner and
 * places it at a fixed offset from there; other platforms keep the scene layout.
 */
using UnityEngine;

public class RepositionOnMobile : MonoBehaviour
{
    private void Start()
    {
        if (Application.platform != RuntimePlatform.Android &&
            Application.platform != RuntimePlatform.IPhonePlayer) return;
        
        RectTransform rt = GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0, 1f);
        rt.anchorMax = new Vector2(0, 1);
        rt.anchoredPosition = new Vector2(324f, -98.78f);
    }
}
