using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// The rules the jobs rest on, related cases together.
/// </summary>
public class RuleTests
{
    [Fact]
    public void AttackDependsOnStaminaAndStance()
    {
        Start();
        Beast hare = Play("Hare");
        hare.Stamina = 4;
        AttackType attack = hare.GetAttack();
        Assert.Equal(("Weak Attack", 2, 3), (attack.name, attack.staminaCost, attack.damage));
        hare.Stamina = 6;
        attack = hare.GetAttack();
        Assert.Equal(("Attack", 5, 6), (attack.name, attack.staminaCost, attack.damage));
        hare.ToggleHunting();
        attack = hare.GetAttack();
        Assert.Equal(("Strong Attack", 6, 9), (attack.name, attack.staminaCost, attack.damage));
        hare.Stamina = 5;
        Assert.Equal("Attack", hare.GetAttack().name);
    }
}
