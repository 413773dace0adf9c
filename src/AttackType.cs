/// <summary>
/// One blow in a fight: what it costs the attacker and the damage it deals.
/// </summary>
public class AttackType
{
    public int staminaCost;
    public int damage;
    public string name;
}
