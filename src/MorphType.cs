using UnityEngine;

/// <summary>
/// Object describing a morph
/// </summary>
[CreateAssetMenu(fileName = "New Morph", menuName = "Morph")]
public class MorphType : ScriptableObject
{
    // --------
    // Public graphics that could change along a respective morph
    // --------

    public Sprite image;

    /// <summary>
    /// Whether or not to have collision with walls
    /// </summary>
    public bool flying = false;

    public SpecialAbility ability;

    public string morphName;
    public string description;

    public int maxStamina;
    public int maxHealth;
    public int baseAttack;
    public float speed;
    /// <summary>
    /// Size and the collider values are applied when a beast morphs into this type.
    /// </summary>
    public float size;
    public Vector2 coliderOffset;
    public float colliderRadius;

    /// <summary>
    /// The player becomes ascendant on reaching a morph whose tier is at least the world's highest.
    /// </summary>
    public int tier;

    public SoundGroup painSounds;
}
