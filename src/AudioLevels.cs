/*
 * Restores saved volume levels into an AudioMixer at startup and saves each change made through
 * its setters. Each name in levelNames is both the mixer's exposed parameter name and the
 * PlayerPrefs key for that linear 0–1 level. All three public setters go through SetLevel, which
 * converts the level to decibels for the mixer and saves the linear value straight away.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioLevels : MonoBehaviour
{

    [SerializeField] private AudioMixer mixer;
    private readonly string[] levelNames = new string[] { "sfxVolume", "musicVolume", "masterVolume" };

    private async void Awake()
    {
        await Awaiters.SecondsRealtime(0.1f);

        foreach (string level in levelNames)
        {
            // Until the flag exists, every level starts at 1 (0 dB) and is saved that way, so
            // later runs read back stored values instead.
            if (PlayerPrefs.HasKey("audioInitialized"))
            {
                SetLevel(level, PlayerPrefs.GetFloat(level));
            }
            else
            {
                SetLevel(level, 1);
            }
        }

        PlayerPrefs.SetInt("audioInitialized", 1);
    }

    /// <summary>
    /// Converts a linear 0–1 level to decibels, so 1 gives 0 dB and 0.5 about -6 dB. A level of 0
    /// gives the mixer's minimum, -80 dB.
    /// </summary>
    private float PercentVolumeToDecibels(float percentage)
    {
        return Mathf.Max(Mathf.Log10(percentage) * 20, -80);
    }
    public void SetSoundEffectVolumeLevel(float newLevel)
    {
        SetLevel("sfxVolume", newLevel);
    }

    public void SetMusicVolumeLevel(float newLevel)
    {
        SetLevel("musicVolume", newLevel);
    }

    public void SetMasterVolumeLevel(float newLevel)
    {
        Debug.Log("SetMasterVolumeLevel to " + newLevel);
        SetLevel("masterVolume", newLevel);

    }

    private void SetLevel(string levelName, float newLevel)
    {
        Debug.Log(levelName + " set to " + newLevel);
        mixer.SetFloat(levelName, PercentVolumeToDecibels(newLevel));

        PlayerPrefs.SetFloat(levelName, newLevel);
        PlayerPrefs.Save();
    }
}
