/*
 * An asset that holds a set of audio clips and is created from the SoundGroup menu entry.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Sound Group", menuName = "SoundGroup")]
public class SoundGroup : ScriptableObject
{
    public AudioClip[] clips;
}
