using System.Linq;
using UnityEngine;
using Xunit;
using static Game;

/// <summary>
/// One test a job, each as a player would go through it.
/// </summary>
public class JobTests
{
    [Fact]
    public void TitleScreenStartsTheGame()
    {
        Start();
        Assert.Equal("Press ENTER to start.", Line(Run("look"), "Canvas/Instructions"));
        Assert.StartsWith("W", Line(Run("key enter", "wait 0.2"), "Interlude/Story"));

        Start(options: new[] { "--gamepad" });
        Assert.Equal("Press START to start.", Line(Run("look"), "Canvas/Instructions"));

        Start(options: new[] { "--platform", "Android" });
        Assert.Equal("Tap to continue.", Line(Run("look"), "Canvas/Instructions"));
        Assert.Contains("Interlude/Story", Run("click Tap", "wait 0.2"));
    }

    [Fact]
    public void IntroTypesWhilePausedThenOpensThePicker()
    {
        Start();
        string look = Run("key enter", "wait 0.5");
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("Welc", Line(look, "Interlude/Story"));
        Assert.StartsWith("I", Line(Run("key enter", "wait 0.2"), "Interlude/Story"));
        for (int line = 0; line < 14; line++) look = Run("key enter", "wait 0.2");
        Assert.DoesNotContain("Interlude/Story", look);
        Assert.Equal(new[] { "Hare", "Bat", "Toad" }, look.Split('\n').Where(l => l.Contains("/Name: ")).Select(l => l.Split(": ")[1].Trim()));
        Assert.Contains("Description: Quick on its feet, quicker to run.", look);
        Assert.Contains("Ability: Adrenaline Rush", look);
    }

    [Fact]
    public void PickingAMorphShapesThePlayer()
    {
        Start();
        Play("Toad");
        string look = Run("look");
        Assert.DoesNotContain("Evolution picker", look);
        Assert.Equal("Toad", Line(look, "World/Player/Nametag"));
        Assert.Equal("25/25", Line(look, "HUD/Health/Label"));
        Assert.Equal("25/25", Line(look, "HUD/Stamina/Label"));
        Assert.Equal("Spit poison ready.", Line(look, "HUD/Ability"));
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void MovingAndStances()
    {
        Start();
        Beast player = Play();
        Run("move 0 1", "wait 1", "move 0 0");
        Assert.True(player.transform.position.y > 1.5f);
        Assert.Equal(player.transform.position.y, Camera.main.transform.position.y);

        Assert.Equal("Hunting", Line(Run("key q"), "HUD/Stance"));
        Assert.Equal("Running", Line(Run("key leftShift"), "HUD/Stance"));
        int stamina = player.Stamina;
        Run("wait 1.1");
        Assert.True(player.Stamina < stamina);
        player.Stamina = 1;
        Assert.Equal("Walking", Line(Run("wait 1.1"), "HUD/Stance"));
        stamina = player.Stamina;
        Run("wait 1.1");
        Assert.True(player.Stamina > stamina);
    }

    [Fact]
    public void SpecialAbilities()
    {
        Start();
        Beast toad = Play("Toad");
        toad.transform.position = new Vector3(300, 300, 0);
        Assert.Equal("Spit poison ready.", Line(Run("key space"), "HUD/Ability"));
        toad.transform.position = Vector3.zero;
        Assert.Equal("Cooldown: 10", Line(Run("key space"), "HUD/Ability"));
        Assert.Single(Object.FindObjectsOfType<BeastProjectile>());
        Run("wait 3");
        Assert.Empty(Object.FindObjectsOfType<BeastProjectile>());
        Assert.Contains(Creatures(), beast => beast.GetComponent<SpriteRenderer>().color.g == 1f && beast.Health < beast.MaximumHealth);

        Run("wait 8", "evolve", "click Owl", "wait 1.6", "key space");
        Assert.Single(Object.FindObjectsOfType<SpriteRenderer>(), sprite => sprite.name == "Screech effect(Clone)");
        Assert.Contains(Creatures(), beast => beast.GetComponent<SpriteRenderer>().color.r == 0.7f);

        Run("wait 10", "evolve", "click Bear", "wait 1.6");
        for (int line = 0; line < 7; line++) Run("key enter", "wait 0.2");
        Assert.Equal("Cooldown: 10", Line(Run("key space"), "HUD/Ability"));
        Assert.Equal(new Color(1f, 0.54f, 0.47f), Player.GetComponent<SpriteRenderer>().color);
        Run("wait 3.6");
        Assert.Equal(Color.white, Player.GetComponent<SpriteRenderer>().color);
        Assert.Equal("Adrenaline rush ready.", Line(Run("wait 7"), "HUD/Ability"));
    }

    [Fact]
    public void FightsAndDevouring()
    {
        Start();
        Beast player = Play("Hare");
        Beast prey = Enemy("Enemy 1");
        Run("key q");
        Chase(prey, 20);
        Assert.Same(player, prey.DevouredBy);
        Assert.Contains(prey, player.devoured);
        string look = Run("look");
        Assert.Contains("Text popup(Clone): Strong Attack", look);
        Assert.Equal("10/40", Line(look, "HUD/Fullness/Label"));
        Assert.Single(Object.FindObjectsOfType<SpriteUIMovement>(), spirit => spirit.transform.parent.name == "Spirit zone");
        Run("wait 1");
        Assert.True(player.EssencePoints > 0);
        Assert.Equal(10, player.EssencePoints + player.Fullness);
    }

    [Fact]
    public void EnemiesRespawnAndUseAbilitiesInHardMode()
    {
        Start();
        Beast player = Play();
        Run("evolve", "click Wolf", "wait 1.6", "key q");
        Beast prey = Enemy("Enemy 2");
        Chase(prey, 20);
        Assert.Same(player, prey.DevouredBy);
        Run("wait 40");
        Assert.False(prey.gameObject.activeSelf);
        bool carried = false;
        for (int step = 0; step < 100 && !prey.gameObject.activeSelf; step++)
        {
            Run("wait 0.5");
            carried |= Object.FindObjectsOfType<MapSpirit>().Any();
        }
        Assert.True(carried);
        Assert.True(prey.gameObject.activeSelf);
        Assert.True((prey.transform.position - new Vector3(7.5f, 12.99f, 0)).magnitude < 2);
        Assert.DoesNotContain(prey, player.devoured);

        Start(savedWin: true);
        Run("click Hard mode");
        Play();
        Run("wait 13");
        Assert.Contains(Creatures(), beast => Line(Run("look"), "World/" + beast.name + "/Ability").StartsWith("Cooldown"));
    }

    private static Beast[] Creatures() => Object.FindObjectsOfType<Beast>().Where(beast => beast != Player).ToArray();
}
