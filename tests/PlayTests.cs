/*
 * Plays each feature end to end through the Game helpers. Every test calls Start for a fresh,
 * seeded game with no saved prefs, or with a saved win. It then drives the game with typed
 * commands and reads the printed "look" text by object path, or inspects live components. Play
 * walks the title and intro to a picked morph, so most tests begin in the world with the player
 * already shaped. Program.Start without Game.Start keeps PlayerPrefs.txt, which is how the saved
 * win and the audio levels are checked across a restart.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using static Game;

/// <summary>
/// One test for each part of the game, played as a player would play it.
/// </summary>
public class PlayTests
{
    [Fact]
    public void TitleScreenStartsTheGame()
    {
        Start();
        Assert.Equal("Press ENTER to start.", Line(Run("look"), "Canvas/Instructions"));
        // The first ENTER leaves the title for the intro interlude.
        Assert.StartsWith("W", Line(Run("key enter", "wait 0.2"), "Interlude/Story"));

        // The launch options only change the prompt text here, so each platform gets its own fresh
        // start.
        Start(options: new[] { "--gamepad" });
        Assert.Equal("Press START to start.", Line(Run("look"), "Canvas/Instructions"));

        Start(options: new[] { "--platform", "Android" });
        Assert.Equal("Tap to continue.", Line(Run("look"), "Canvas/Instructions"));
        // On Android the prompt is a button named Tap rather than a key.
        Assert.Contains("Interlude/Story", Run("click Tap", "wait 0.2"));
    }

    [Fact]
    public void IntroTypesWhilePausedThenOpensThePicker()
    {
        Start();
        // Half a second in, only "Welc" has been typed, so the story appears a letter at a time.
        string look = Run("key enter", "wait 0.5");
        // The interlude stops scaled time, yet the text still advances, so typing does not depend
        // on Time.timeScale.
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("Welc", Line(look, "Interlude/Story"));
        // An ENTER in the middle of a line moves on to another line, here one starting with "I".
        Assert.StartsWith("I", Line(Run("key enter", "wait 0.2"), "Interlude/Story"));
        // 1 + 1 + 14 presses make the same sixteen ENTERs that Play sends before clicking a morph.
        for (int line = 0; line < 14; line++) look = Run("key enter", "wait 0.2");
        Assert.DoesNotContain("Interlude/Story", look);
        Assert.Equal(new[] { "Hare", "Bat", "Toad" }, Options(look));
        Assert.Contains("Description: Quick on its feet, quicker to run.", look);
        Assert.Contains("Ability: Adrenaline Rush", look);

        // On a phone, one tap after a later interlude's first line shows the second line.
        Start(options: new[] { "--platform", "Android" });
        Play();
        // "evolve" opens the picker directly. Reaching Bear starts a later interlude, and the
        // eight seconds let its first line appear.
        Run("evolve", "click Wolf", "wait 1.6", "evolve", "click Bear", "wait 8");
        Assert.StartsWith("I", Line(Run("click Tap", "wait 0.2"), "Interlude/Story"));
    }

    [Fact]
    public void PickingAMorphShapesThePlayer()
    {
        Start();
        Play("Toad");
        string look = Run("look");
        // Picking closes the picker, so its entries no longer print.
        Assert.DoesNotContain("Evolution picker", look);
        Assert.Equal("Toad", Line(look, "World/Player/Nametag"));
        Assert.Equal("25/25", Line(look, "HUD/Health/Label"));
        Assert.Equal("25/25", Line(look, "HUD/Stamina/Label"));
        Assert.Equal("Spit poison ready.", Line(look, "HUD/Ability"));
        // Time runs again once the picker has closed.
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void MovingAndStances()
    {
        Start();
        Beast player = Play();
        Run("move 0 1", "wait 1", "move 0 0");
        // One second of holding up carries the player past 1.5 units, and the camera keeps the
        // same height as the player.
        Assert.True(player.transform.position.y > 1.5f);
        Assert.Equal(player.transform.position.y, Camera.main.transform.position.y);

        // Q toggles the hunting stance and left shift toggles running; the HUD names the current
        // stance.
        Assert.Equal("Hunting", Line(Run("key q"), "HUD/Stance"));
        Assert.Equal("Running", Line(Run("key leftShift"), "HUD/Stance"));
        int stamina = player.Stamina;
        Run("wait 1.1");
        Assert.True(player.Stamina < stamina);
        player.Stamina = 1;
        // Running cannot last on 1 stamina, so the stance falls back to Walking.
        Assert.Equal("Walking", Line(Run("wait 1.1"), "HUD/Stance"));
        stamina = player.Stamina;
        Run("wait 1.1");
        // Walking gains stamina back.
        Assert.True(player.Stamina > stamina);
    }

    [Fact]
    public void SpecialAbilities()
    {
        Start();
        Beast toad = Play("Toad");
        // Far from every creature, space leaves the poison ready and sets no cooldown.
        toad.transform.position = new Vector3(300, 300, 0);
        Assert.Equal("Spit poison ready.", Line(Run("key space"), "HUD/Ability"));
        toad.transform.position = Vector3.zero;
        // Near the creatures at the origin, the spit fires one projectile and starts a 10-second
        // cooldown.
        Assert.Equal("Cooldown: 10", Line(Run("key space"), "HUD/Ability"));
        Assert.Single(Object.FindObjectsOfType<BeastProjectile>());
        Run("wait 3");
        Assert.Empty(Object.FindObjectsOfType<BeastProjectile>());
        // A hit creature keeps a full green channel in its tint and has lost health.
        Assert.Contains(Creatures(), beast => beast.GetComponent<SpriteRenderer>().color.g == 1f && beast.Health < beast.MaximumHealth);

        // Waiting 3 + 8 seconds outlasts the 10-second spit cooldown before the next evolution.
        Run("wait 8", "evolve", "click Owl", "wait 1.6");
        Beast prey = Creatures().OrderBy(beast => (beast.transform.position - Player.transform.position).sqrMagnitude).First();
        Beast killer = null;
        // At 1 health the nearest creature dies to the screech, and the OnDeath handler records
        // the player as the killer.
        prey.Health = 1;
        prey.OnDeath += (sender, by) => killer = by;
        Run("key space");
        Assert.Same(Player, killer);
        Assert.Single(Object.FindObjectsOfType<SpriteRenderer>(), sprite => sprite.name == "Screech effect(Clone)");
        // A creature that survives a screech keeps a tint whose red channel is 0.7.
        Assert.Equal(0.7f, prey.GetComponent<SpriteRenderer>().color.r);

        Run("wait 10", "evolve", "click Bear", "wait 1.6");
        // Seven ENTERs get through the interlude that reaching Bear starts.
        for (int line = 0; line < 7; line++) Run("key enter", "wait 0.2");
        Assert.Equal("Cooldown: 10", Line(Run("key space"), "HUD/Ability"));
        Assert.Equal(new Color(1f, 0.54f, 0.47f), Player.GetComponent<SpriteRenderer>().color);
        // The rush tint lasts under 3.6 seconds. The 3.6 + 7 seconds then cover the 10-second
        // cooldown.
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
        // Hunting makes the hits Strong Attacks, which the popup text confirms.
        Run("key q");
        Chase(prey, 20);
        Assert.Same(player, prey.DevouredBy);
        Assert.Contains(prey, player.devoured);
        string look = Run("look");
        Assert.Contains("Text popup(Clone): Strong Attack", look);
        // Devouring the prey puts 10 into a 40-size stomach.
        Assert.Equal("10/40", Line(look, "HUD/Fullness/Label"));
        Assert.Single(Object.FindObjectsOfType<SpriteUIMovement>(), spirit => spirit.transform.parent.name == "Spirit zone");
        Run("wait 1");
        Assert.True(player.EssencePoints > 0);
        // A second later part of the fullness has become essence, and the two still add up to 10.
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
        // The devoured prey stays gone for at least 40 seconds.
        Run("wait 40");
        Assert.False(prey.gameObject.activeSelf);
        bool carried = false;
        // Polls for up to 50 seconds, noting whether a MapSpirit ever appears before the prey
        // comes back.
        for (int step = 0; step < 100 && !prey.gameObject.activeSelf; step++)
        {
            Run("wait 0.5");
            carried |= Object.FindObjectsOfType<MapSpirit>().Any();
        }
        Assert.True(carried);
        Assert.True(prey.gameObject.activeSelf);
        // The prey returns near its spawn point and is no longer in the player's devoured list.
        Assert.True((prey.transform.position - new Vector3(7.5f, 12.99f, 0)).magnitude < 2);
        Assert.DoesNotContain(prey, player.devoured);

        // The Hard mode button needs the saved win, which Start writes as WonGame=1.
        Start(savedWin: true);
        Run("click Hard mode");
        Play();
        Run("wait 13");
        // After 13 seconds in hard mode, at least one creature shows an ability cooldown, so
        // enemies have used abilities.
        Assert.Contains(Creatures(), beast => Line(Run("look"), "World/" + beast.name + "/Ability").StartsWith("Cooldown"));
    }

    [Fact]
    public void EvolvingToTheHighestTierAscends()
    {
        Start();
        Beast player = Play();
        player.EssencePoints = 20;
        // Twenty essence opens the second-tier picker within one frame and spends all of it.
        Assert.Equal(new[] { "Wolf", "Owl", "Viper" }, Options(Run("wait 0.02")));
        Assert.Equal(0, player.EssencePoints);
        Run("click Wolf", "wait 1.6");
        player.EssencePoints = 40;
        Run("click Bear", "wait 1.6");
        // Picking Bear with 40 essence makes the player ascendant and starts the interlude whose
        // first line begins with "N".
        Assert.True(player.Ascendant);
        Assert.StartsWith("N", Line(Run("look"), "Interlude/Story"));
        for (int line = 0; line < 7; line++) Run("key enter", "wait 0.2");
        // Morphs[7] is set directly on the player; after 1.6 seconds no interlude shows.
        player.MorphIntoType(Scenes.Morphs[7]);
        Assert.DoesNotContain("Interlude/Story", Run("wait 1.6"));

        Beast prey = Enemy("Enemy 2");
        Chase(prey, 20);
        Assert.Same(player, prey.DevouredBy);
        int last = player.EssencePoints, gain = 0;
        // Records the largest single rise in essence between change events.
        player.EssencePointsChanged += (sender, essence) => (gain, last) = (Math.Max(gain, essence - last), essence);
        Run("wait 86");
        // Over 86 seconds the largest single gain is exactly 50.
        Assert.Equal(50, gain);
        Assert.False(prey.gameObject.activeSelf);
        // In that time the prey has not returned and no spirit icon is left in flight.
        Assert.Empty(Object.FindObjectsOfType<SpriteUIMovement>());
    }

    [Fact]
    public void DeathAndEscape()
    {
        Start();
        Beast player = Play("Bat");
        player.EssencePoints = 10;
        // Waits up to 30 seconds for an enemy to devour the bat.
        for (int step = 0; step < 60 && player.gameObject.activeSelf; step++) Run("wait 0.5");
        Beast killer = player.DevouredBy;
        Run("wait 2");
        // Two seconds after death the camera centers on the killer.
        Assert.Equal((Vector2) killer.transform.position, (Vector2) Camera.main.transform.position);
        string look = Run("wait 2.1");
        Assert.StartsWith("It", Line(look, "Interlude/Story"));
        // The escape starts with the player's 10 essence and a camera size of 5.
        Assert.Equal("Essence: 10", Line(look, "Escape sequence(Clone)/Spirit/Essence"));
        Assert.Equal(5, Camera.main.orthographicSize);
        SpiritController spirit = Object.FindObjectOfType<SpiritController>();
        for (int line = 0; line < 3; line++) Run("key enter", "wait 0.2");
        Run("wait 4");
        // Essence drains while the spirit waits.
        Assert.True(spirit.Essence < 10);
        Run("move 1 0");
        // Moves right for up to 6 seconds until the spirit object is destroyed, which Unity's bool
        // test reports as false.
        for (int step = 0; step < 300 && spirit; step++) Run("wait 0.02");
        Run("move 0 0");
        Assert.False(spirit);
        // The destroyed spirit's field can still be read, and the player keeps exactly what was
        // left.
        Assert.Equal(spirit.Essence, player.EssencePoints);
        Assert.Single(Object.FindObjectsOfType<MapSpirit>());
        for (int step = 0; step < 30 && !player.gameObject.activeSelf; step++) Run("wait 0.5");
        // The player respawns at the origin with the first-tier picker again.
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.Equal(new[] { "Hare", "Bat", "Toad" }, Options(Run("look")));

        Run("click Bat", "wait 1.6");
        for (int step = 0; step < 60 && player.gameObject.activeSelf; step++) Run("wait 0.5");
        // A second death shows the escape without the interlude.
        look = Run("wait 4.2");
        Assert.True(Object.FindObjectOfType<SpiritController>());
        Assert.DoesNotContain("Interlude/Story", look);
    }

    [Fact]
    public void VictoryIsSavedAndOffersHardMode()
    {
        Start();
        Beast player = Play();
        // 1501 essence is enough for the click on Wolf to trigger the win sequence.
        player.EssencePoints = 1501;
        Run("click Wolf");
        Assert.Single(Object.FindObjectsOfType<IncreaseInSize>());
        // The victory interlude starts at 8.2 seconds, and six lines later the credits show.
        Assert.StartsWith("F", Line(Run("wait 8.2"), "Interlude/Story"));
        for (int line = 0; line < 6; line++) Run("key enter", "wait 0.2");
        Assert.Equal("Thanks for playing.", Line(Run("wait 0.1"), "Canvas/Credits"));

        Program.Start();
        Run("click Hard mode");
        Assert.True(StateManager.Instance.HardMode);
    }

    [Fact]
    public void AudioLevelsAreSavedAndApplied()
    {
        Start();
        Play();
        Run("click Menu");
        Assert.Equal(1, Object.FindObjectsOfType<Slider>().Single(slider => slider.name == "Master").value);
        Run("slide Master 0.5");
        // The slider maps to decibels as 20·log10(value): 0.5 gives about -6.02 dB.
        Assert.Equal(-6.02, Volume("masterVolume"), 2);
        Run("slide Effects 0");
        // A slider at zero maps to -80 dB.
        Assert.Equal(-80, Volume("sfxVolume"));

        Program.Start();
        Run("key enter", "wait 0.2", "click Menu");
        Assert.Equal(-6.02, Volume("masterVolume"), 2);
        // The untouched music level stays at 0 dB after the restart.
        Assert.Equal(0, Volume("musicVolume"), 2);
        Assert.Equal(0.5f, Object.FindObjectsOfType<Slider>().Single(slider => slider.name == "Master").value);
    }

    [Fact]
    public void PauseMenuPausesAndExits()
    {
        Start();
        Play();
        Run("click Menu");
        // The menu stops time, and Resume starts it again.
        Assert.Equal(0, Time.timeScale);
        Run("click Resume");
        Assert.Equal(1, Time.timeScale);
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        Run("click Menu", "click Exit");
        // The handler is removed before the assertion, so it never fires during later tests.
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void DebugConsoleCommands()
    {
        Start();
        Play();
        TextWriter console = Console.Out;
        var output = new StringWriter();
        // Console.Out is swapped for a buffer while "dance" runs, to capture the command help it
        // prints.
        Console.SetOut(output);
        Run("dance");
        Console.SetOut(console);
        Assert.Contains("evolve: Causes the player to evolve", output.ToString());
        Assert.Contains("win: Ends the game in player victory.", output.ToString());
        Assert.Contains("clearData: Erases all stored data.", output.ToString());

        Assert.Equal(new[] { "Wolf", "Owl", "Viper" }, Options(Run("evolve")));
        Run("win");
        // "win" stores WonGame and starts the growth effect; "clearData" removes the key and
        // empties the prefs file.
        Assert.True(PlayerPrefs.HasKey("WonGame"));
        Assert.Single(Object.FindObjectsOfType<IncreaseInSize>());
        Run("clearData");
        Assert.False(PlayerPrefs.HasKey("WonGame"));
        Assert.Empty(File.ReadAllText("PlayerPrefs.txt"));
    }

    [Fact]
    public void EffectsAndMobileOnlyObjects()
    {
        Start();
        Beast player = Play();
        Assert.Empty(Object.FindObjectsOfType<MobileOnly>());
        Run("evolve", "click Wolf", "wait 1.6");
        // Losing 5 shows a "-5" popup. The health bar aims for 0.875, which is 35 of 40.
        player.Health -= 5;
        TextPopup popup = Object.FindObjectsOfType<TextPopup>().Single(text => text.uiText.text == "-5");
        Image bar = Object.FindObjectsOfType<Image>().Single(fill => fill.transform.parent.name == "Health");
        float y = popup.transform.position.y;
        float gap = Math.Abs(bar.fillAmount - 0.875f);
        Run("wait 0.5");
        Assert.True(popup.transform.position.y > y && popup.uiText.color.a < 1);
        // Half a second later the bar has closed at least a tenth of the gap to 0.875 but has not
        // reached it.
        Assert.InRange(Math.Abs(bar.fillAmount - 0.875f), 0.001f, gap * 0.9f);
        Run("wait 0.8");
        // The popup rises, fades, and is destroyed within 1.3 seconds.
        Assert.False(popup);

        Enemy("Enemy 3").Health = 0;
        Light2D dissolve = Object.FindObjectOfType<FadingLight>().GetComponent<Light2D>();
        Run("wait 0.5");
        // A creature's death leaves a light that has dimmed only part way after half a second.
        Assert.InRange(dissolve.intensity, 0.5f, 0.99f);

        Light2D day = Object.FindObjectOfType<DayCycle>().GetComponent<Light2D>();
        float light = day.intensity;
        Run("wait 10");
        // The day light dims over the next 10 seconds and brightens over the 40 after that.
        Assert.True(day.intensity < light);
        light = day.intensity;
        Run("wait 40");
        Assert.True(day.intensity > light);

        Start(options: new[] { "--platform", "Android" });
        Run("click Tap", "wait 0.1");
        // Only the Android start makes the mobile-only object and moves the repositioned element.
        Assert.Single(Object.FindObjectsOfType<MobileOnly>());
        Assert.Equal(new Vector2(324f, -98.78f), Object.FindObjectOfType<RepositionOnMobile>().GetComponent<RectTransform>().anchoredPosition);
    }

    /// <summary>
    /// Returns NaN when the mixer has no such parameter, so a comparison fails instead of reading
    /// 0.
    /// </summary>
    private static float Volume(string level) => Scenes.Mixer.GetFloat(level, out float volume) ? volume : float.NaN;

    /// <summary>
    /// Every beast except the player.
    /// </summary>
    private static Beast[] Creatures() => Object.FindObjectsOfType<Beast>().Where(beast => beast != Player).ToArray();
}
