/*
 * Holds one counted StateManager pause for as long as this object is enabled.
 */
using UnityEngine;

public class PauseWhenActive : MonoBehaviour
{
    private void OnEnable()
    {
        StateManager.Instance.Pause();
    }

    private void OnDisable()
    {
        StateManager.Instance.UnPause();
    }
}
