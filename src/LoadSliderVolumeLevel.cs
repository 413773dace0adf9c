/*
 * Sets its slider to the level saved under volumeLevelName each time it is enabled. The name must
 * match an AudioLevels key, and a missing key reads as 0.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class LoadSliderVolumeLevel : MonoBehaviour
{
    [SerializeField] private string volumeLevelName;

    private Slider slider;

    void Awake()
    {
        slider = GetComponent<Slider>();
    }


    private void OnEnable()
    {
        slider.value = PlayerPrefs.GetFloat(volumeLevelName);
    }
}
