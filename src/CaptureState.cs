/// <summary>
/// Enums naming movement stances, special abilities and spirit capture states.
/// </summary>
public enum StanceType
{
    Walking,
    Running,
    Hunting,
}

public enum SpecialAbility
{
    Screech,
    SpitPoison,
    AdrenalineRush,
}

internal enum SpiritState
{
    Captive,
    Escaped,
    Dissolving
}
