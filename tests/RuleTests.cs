/*
 * Checks single game rules by setting a beast's values directly and reading the outcome. Each test
 * or helper begins with a fresh seeded game through Game.Start and Play. Flees stages a hunting
 * hare near one enemy and reports whether the enemy turns away. Escape forces the player's death
 * to a chosen enemy, sets the turrets' disable chances, and returns how many turrets remain and
 * each bullet's damage.
 */
using System.Linq;
using UnityEngine;
using Math = System.Math;
using Xunit;
using static Game;

/// <summary>
/// The rules that play rests on, related cases together.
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
        // At 4 stamina only the Weak Attack is affordable: it costs 2 and deals 3.
        Assert.Equal(("Weak Attack", 2, 3), (attack.name, attack.staminaCost, attack.damage));
        hare.Stamina = 6;
        attack = hare.GetAttack();
        Assert.Equal(("Attack", 5, 6), (attack.name, attack.staminaCost, attack.damage));
        hare.ToggleHunting();
        attack = hare.GetAttack();
        // Hunting at 6 stamina gives the Strong Attack (cost 6, damage 9).
        Assert.Equal(("Strong Attack", 6, 9), (attack.name, attack.staminaCost, attack.damage));
        hare.Stamina = 5;
        // At 5 stamina the Strong Attack's cost of 6 is out of reach, so hunting falls back to the
        // Attack costing 5.
        Assert.Equal("Attack", hare.GetAttack().name);
    }

    [Fact]
    public void EnemiesFleeByTierAndHealthOrInHardModeByHitsToKill()
    {
        // In normal mode the enemy's and player's health decide: it flees at 8 against 18 and
        // stays at 14 against 12.
        Assert.True(Flees(hardMode: false, playerHealth: 18, enemyHealth: 8));
        Assert.False(Flees(hardMode: false, playerHealth: 12, enemyHealth: 14));
        // The hunting hare's strong attack (9) needs two hits, the enemy's (6) three.
        Assert.True(Flees(hardMode: true, playerHealth: 13, enemyHealth: 14));
    }

    // A hunting hare meets a tier-0 enemy away from the others; true when the enemy turns away.
    private static bool Flees(bool hardMode, int playerHealth, int enemyHealth)
    {
        Start(savedWin: hardMode);
        if (hardMode) Run("click Hard mode");
        Beast player = Play();
        Beast enemy = Enemy("Enemy 1");
        Run("key q");
        // The pair is moved to (200, 200), with the enemy 5 units east, so no other creature
        // interferes.
        player.transform.position = new Vector3(200, 200, 0);
        enemy.transform.position = new Vector3(205, 200, 0);
        player.Health = playerHealth;
        enemy.Health = enemyHealth;
        Vector2 way;
        int frames = 0;
        do
        {
            Run("wait 0.02");
            way = player.transform.position - enemy.transform.position;
        } while (++frames < 150 && Math.Abs(way.x * enemy.moveDir.y - way.y * enemy.moveDir.x) > 0.01f);
        Assert.True(frames < 150);
        // A negative dot product means the enemy moves away. With way (-5, 0) and moveDir (1, 0),
        // the dot product is -5, so it flees.
        return way.x * enemy.moveDir.x + way.y * enemy.moveDir.y < 0;
    }

    [Fact]
    public void BeastValuesAreClampedAndDeathIsRaisedAgainAtZero()
    {
        Start();
        Play();
        Beast enemy = Enemy("Enemy 1");
        int deaths = 0;
        enemy.OnDeath += (sender, killer) => deaths++;
        enemy.Health = 500;
        // Health, stamina and fullness are each clamped to the range from 0 to their maximum.
        Assert.Equal(enemy.MaximumHealth, enemy.Health);
        enemy.Stamina = 500;
        Assert.Equal(enemy.MaximumStamina, enemy.Stamina);
        enemy.Stamina = -3;
        Assert.Equal(0, enemy.Stamina);
        enemy.Fullness = 500;
        Assert.Equal(enemy.StomachSize, enemy.Fullness);
        enemy.Fullness = -1;
        Assert.Equal(0, enemy.Fullness);
        enemy.Health = -5;
        Assert.Equal(0, enemy.Health);
        enemy.Health = 0;
        // Setting health to -5 is clamped to 0 and raises OnDeath; setting 0 again raises it a
        // second time.
        Assert.Equal(2, deaths);
    }

    [Fact]
    public void PausesAreCountedAndAnExtraUnpauseStillResumes()
    {
        Start();
        Play();
        StateManager state = StateManager.Instance;
        state.Pause();
        state.Pause();
        state.UnPause();
        // Two pauses need two unpauses before time runs.
        Assert.Equal(0, Time.timeScale);
        state.UnPause();
        Assert.Equal(1, Time.timeScale);
        // An unpause while already running leaves no debt, so the next pause and unpause pair
        // resumes time.
        state.UnPause();
        state.Pause();
        state.UnPause();
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void TurretsFollowTheKillersTier()
    {
        var (turrets, damage) = Escape("Enemy 11", new[] { 1f, 1f, 0f, 1f, 1f, 1f });
        // Only the entry at the killer's tier counts. A zero at index 2 for Enemy 11, or at index
        // 0 for Enemy 1, keeps all four turrets, and a 1 there removes them all.
        Assert.Equal(4, turrets);
        // Bullets from a tier-2 killer deal 2 damage, and from Enemy 1 they deal 1.
        Assert.All(damage, bullet => Assert.Equal(2, bullet));
        (turrets, damage) = Escape("Enemy 1", new[] { 0f, 1f, 1f, 1f, 1f, 1f });
        Assert.Equal(4, turrets);
        Assert.All(damage, bullet => Assert.Equal(1, bullet));
        (turrets, _) = Escape("Enemy 1", new[] { 1f, 0f, 0f, 0f, 0f, 0f });
        Assert.Equal(0, turrets);
    }

    // The player dies to the named enemy; the escape's turrets get the given disable chances.
    private static (int turrets, int[] damage) Escape(string killer, float[] disableChances)
    {
        Start();
        Beast player = Play();
        // Calls the death handler directly rather than waiting for a fight.
        StateManager.Instance.OnPlayerDeath(player, player.GetComponent<PlayerController>(), Enemy(killer));
        while (!Object.FindObjectsOfType<Turret>().Any()) Run("wait 0.02");
        // The chances are set before the next frame, which applies them.
        foreach (Turret turret in Object.FindObjectsOfType<Turret>()) turret.disableChanceByDifficulty = disableChances;
        Run("wait 0.02");
        return (Object.FindObjectsOfType<Turret>().Length,
            Object.FindObjectsOfType<ProjectileVelocity>().Select(bullet => bullet.damage).ToArray());
    }

    [Fact]
    public void EvolvingNeedsTheTiersEssenceAndEnemyTiersGrowWithDistance()
    {
        Start();
        Play();
        MorphManager morphs = MorphManager.Instance;
        Beast low = Enemy("Enemy 1"), high = Enemy("Enemy 11");
        low.EssencePoints = 19;
        // The first evolution needs 20 essence, so 19 is one short.
        Assert.False(morphs.CanEvolve(low));
        low.EssencePoints = 20;
        Assert.True(morphs.CanEvolve(low));
        high.EssencePoints = 1000;
        // Enemy 11 cannot evolve even with 1000 essence.
        Assert.False(morphs.CanEvolve(high));
        // Enemy tier grows with distance from the origin: 29 gives tier 0, 31 gives tier 1, 61
        // gives tier 2, and 500 stays at tier 2.
        Assert.Equal(new[] { 0, 0, 1, 2, 2 },
            new[] { 0f, 29f, 31f, 61f, 500f }.Select(x => morphs.GetMorphTypeForEnemy(new Vector3(0, x, 0)).tier));
    }

    [Fact]
    public void RunningNeedsMoreThanOneStamina()
    {
        Start();
        Beast player = Play();
        player.Stamina = 1;
        // Running needs more than 1 stamina; with 2 it starts, and a second press returns to
        // walking.
        Assert.Equal("Walking", Line(Run("key leftShift"), "HUD/Stance"));
        player.Stamina = 2;
        Assert.Equal("Running", Line(Run("key leftShift"), "HUD/Stance"));
        Assert.Equal("Walking", Line(Run("key leftShift"), "HUD/Stance"));
    }
}
