/*
 * Builds the game's three scenes and their shared assets in code. Register hands each builder
 * method to SceneManager under its scene name. The first Title build also runs BuildAssets, which
 * fills the static prefab, sprite, clip, Mixer and Morphs fields. Game's builder reads those
 * fields, so Title must be built before Game in a process, or Morphs[0] throws. Every object comes
 * from Make, and Add or Set fill serialized fields by reflection from name and value pairs, so a
 * misspelt field name fails only at run time.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// What the Unity editor would hold, built in code: the Title, Game and Credits scenes, the prefabs
/// (under an inactive holder kept across loads), the morph data, and blank art and sound.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Templates built once by BuildAssets under the inactive prefabs holder, then passed as field
    /// values to components in the scene builders.
    /// </summary>
    private static GameObject prefabs, textPopup, morphEffect, screech, poisonBall, bullet, mapSpirit,
        stomachSpirit, dissolve, gameEnd, option, escape;
    private static Sprite blank;
    private static AudioClip silence;

    /// <summary>
    /// Null until BuildAssets has run, which happens on the first Title build.
    /// </summary>
    public static AudioMixer Mixer { get; private set; }
    public static MorphType[] Morphs { get; private set; }

    public static void Register()
    {
        // Each name here is the string that SceneManager.LoadScene takes, as Program does with
        // "Title".
        SceneManager.AddScene("Title", Title);
        SceneManager.AddScene("Game", Game);
        SceneManager.AddScene("Credits", Credits);
    }

    private static void Title()
    {
        // The bool conversion is false for null or destroyed, so the assets are built on the first
        // Title load only; the holder is kept across loads, and later Title loads reuse it.
        if (!prefabs) BuildAssets();
        Add<StateManager>(Make("State manager"), "escapePrefab", escape);
        MakeCamera("Main Camera", "MainCamera");
        var canvas = Make("Canvas", ui: true);
        canvas.AddComponent<Canvas>();
        var hardMode = Make("Hard mode", canvas, ui: true);
        // The hard mode toggle starts inactive and is handed to the menu as hardModeSelector.
        hardMode.SetActive(false);
        Label(hardMode, "Label", "Hard mode");
        // Add takes alternating field names and values; Label returns the new Text, here reading
        // "Press ENTER to start.", and the Tap trigger is made inline.
        var menu = Add<StartMenuController>(canvas, "instructions", Label(canvas, "Instructions", "Press ENTER to start."),
            "tap", Make("Tap", canvas, ui: true).AddComponent<EventTrigger>(), "hardModeSelector", hardMode);
        // The listener is wired after the menu exists, because it calls the menu's SetHardMode.
        hardMode.AddComponent<Toggle>().onValueChanged.AddListener(menu.SetHardMode);
    }

    private static void Game()
    {
        var state = Make("State manager");
        var hud = Make("HUD", ui: true);
        var world = Make("World");
        var picker = Make("Evolution picker", ui: true);
        // The picker and the pause menu start inactive and are switched on later, by the interlude
        // or the Menu button.
        picker.SetActive(false);
        var interlude = Make("Interlude", ui: true);
        var pauseMenu = Make("Pause menu", ui: true);
        pauseMenu.SetActive(false);

        Add<TextPopupsManager>(Make("Text popups"), "textPrefab", textPopup);
        // Morphs spans tiers 0 to 2, and CanEvolve checks Tier < 2 first, so only indexes 0 and 1
        // are read: 20 essence to leave tier 0, 40 to leave tier 1.
        Add<MorphManager>(Make("Morph manager"), "morphs", Morphs, "essenceToEvolve", new[] { 20, 40 }, "tierDistance", 30f);
        MakeCamera("Main Camera", "MainCamera");
        var minimapCamera = MakeCamera("Minimap Camera");
        Add<DayCycle>(Make("Global light"), "cycleTime", 30f);
        var audioLevels = Add<AudioLevels>(Make("Audio"), "mixer", Mixer);

        var abilityText = Label(hud, "Ability");
        var player = Make("Player", world, tag: "Creature");
        var playerBeast = Creature(player, abilityText);
        // The HUD's Canvas is created inline and given to the picker as regularUI.
        var evolutionPicker = Add<EvolutionPicker>(picker, "regularUI", hud.AddComponent<Canvas>(), "optionPrefab", option,
            "player", playerBeast, "optionHolder", Make("Options", picker, ui: true));
        // The player starts as Morphs[0], the tier-0 Hare; its three bars and two labels live on
        // the HUD.
        Add<PlayerController>(player, "minimapCamera", minimapCamera, "healthBar", Bar(hud, "Health"),
            "staminaBar", Bar(hud, "Stamina"), "fullnessBar", Bar(hud, "Fullness"), "stanceIndicator", Label(hud, "Stance", "Walking"),
            "essenceIndicator", Label(hud, "Essence", "Essence: 0"), "uiSpiritIndicator", stomachSpirit,
            "spiritZone", Make("Spirit zone", hud, ui: true), "initialType", Morphs[0], "evolutionPicker", evolutionPicker,
            "mapSpiritPrefab", mapSpirit);
        Button(hud, "Menu").onClick.AddListener(() => pauseMenu.SetActive(true));
        Make("Touch controls", hud, ui: true).AddComponent<MobileOnly>();
        Make("Minimap", hud, ui: true).AddComponent<RepositionOnMobile>();

        // Enemies ring the world's centre, one ring a tier.
        int number = 0;
        // Each pair is an enemy count and a ring radius, for 13 enemies in all. The MorphManager
        // stands at the origin with tierDistance 30, so GetMorphTypeForEnemy would give 15/30 →
        // tier 0, 45/30 = 1.5 → tier 1 and 75/30 = 2.5 → tier 2.
        foreach (var (count, distance) in new[] { (6, 15f), (4, 45f), (3, 75f) })
            for (int i = 0; i < count; i++)
            {
                // Evenly spaced angles: the second ring, with 4 enemies, puts i = 1 at π/2, about
                // (0, 45).
                float angle = i * 2 * MathF.PI / count;
                // Pre-increment, so the names run Enemy 1 to Enemy 13.
                var enemy = Make("Enemy " + ++number, world, distance * MathF.Cos(angle), distance * MathF.Sin(angle), "Creature");
                Creature(enemy, Label(enemy, "Ability"));
                Add<Enemy>(enemy, "healthBar", Bar(enemy, "Health bar"), "mapSpiritPrefab", mapSpirit);
                Add<DissolveOnDeath>(enemy, "dissolveVfxPrefab", dissolve);
            }
        // Trees are tagged "Tree" and get radius-1 colliders at fixed spots.
        foreach (var (x, y) in new[] { (-4f, 5f), (5f, -6f), (-12f, -3f), (20f, 14f) })
            Add<CircleCollider2D>(Make("Tree", world, x, y, "Tree"), "radius", 1f);

        Label(interlude, "Story");
        Label(interlude, "Hint", "Press ENTER to continue.");
        interlude.AddComponent<AudioSource>();
        // The interlude is given the picker GameObject itself, not its EvolutionPicker component.
        var interludeController = Add<InterludeController>(interlude,
            "tap", Make("Tap", interlude, ui: true).AddComponent<EventTrigger>(), "evolutionPicker", picker);

        pauseMenu.AddComponent<PauseWhenActive>();
        // Each slider's name is its label; the level string names the volume entry it loads, and
        // setLevel runs on each change.
        Volume(pauseMenu, "Effects", "sfxVolume", audioLevels.SetSoundEffectVolumeLevel);
        Volume(pauseMenu, "Music", "musicVolume", audioLevels.SetMusicVolumeLevel);
        Volume(pauseMenu, "Master", "masterVolume", audioLevels.SetMasterVolumeLevel);
        Button(pauseMenu, "Resume").onClick.AddListener(() => pauseMenu.SetActive(false));
        ExitButton(pauseMenu);

        // The StateManager is filled last, since its fields name the interlude controller and the
        // world and HUD objects, which must exist by then.
        Add<StateManager>(state, "escapePrefab", escape, "interlude", interludeController, "gameEndEffect", gameEnd,
            "toDisable", new[] { world, hud });
    }

    private static void Credits()
    {
        var canvas = Make("Canvas", ui: true);
        canvas.AddComponent<Canvas>();
        Label(canvas, "Credits", "Thanks for playing.");
        ExitButton(canvas);
    }

    /// <summary>
    /// The holder is inactive, so nothing under it is active in the hierarchy, and
    /// DontDestroyOnLoad keeps it through scene loads.
    /// </summary>
    private static void BuildAssets()
    {
        prefabs = Make("Prefabs");
        prefabs.SetActive(false);
        Object.DontDestroyOnLoad(prefabs);
        // Blank art and silent sound fill every sprite and clip field, so the scripts get non-null
        // assets.
        blank = new Sprite { name = "Blank" };
        silence = new AudioClip { name = "Silence" };
        Mixer = new AudioMixer { name = "Mixer" };

        textPopup = Make("Text popup", prefabs, ui: true);
        Add<TextPopup>(textPopup, "uiText", textPopup.AddComponent<Text>());
        morphEffect = Make("Morph effect", prefabs);
        morphEffect.AddComponent<SpriteRenderer>();
        screech = Make("Screech effect", prefabs);
        screech.AddComponent<SpriteRenderer>();
        poisonBall = Make("Poison ball", prefabs);
        poisonBall.AddComponent<Rigidbody2D>();
        Add<CircleCollider2D>(poisonBall, "isTrigger", true, "radius", 0.3f);
        Add<ProjectileVelocity>(poisonBall, "speed", 8f);
        poisonBall.AddComponent<BeastProjectile>();
        // The bullet is tagged "Projectile" and keeps ProjectileVelocity's default speed, while
        // the poison ball is set to 8.
        bullet = Make("Turret bullet", prefabs, tag: "Projectile");
        bullet.AddComponent<Rigidbody2D>();
        Add<CircleCollider2D>(bullet, "isTrigger", true, "radius", 0.2f);
        bullet.AddComponent<ProjectileVelocity>();
        bullet.AddComponent<Light2D>();
        mapSpirit = Make("Map spirit", prefabs);
        Add<MapSpirit>(mapSpirit, "moveSpeed", 8f);
        stomachSpirit = Make("Stomach spirit", prefabs, ui: true);
        Add<SpriteUIMovement>(stomachSpirit, "wanderDist", new Vector2(20, 10), "wanderSpeed", 15f);
        dissolve = Make("Dissolve effect", prefabs);
        dissolve.AddComponent<SpriteRenderer>();
        dissolve.AddComponent<Light2D>();
        Add<FadingLight>(dissolve, "fadeTime", 2f);
        gameEnd = Make("Game end effect", prefabs);
        gameEnd.AddComponent<SpriteRenderer>();
        Add<IncreaseInSize>(gameEnd, "animateTime", 6f, "goalSize", 30f);

        // The option template carries an Image and a Button, then a portrait and Name, Description
        // and Ability labels.
        option = Make("Evolution option", prefabs, ui: true);
        option.AddComponent<Image>();
        option.AddComponent<Button>();
        Make("Portrait", option, ui: true).AddComponent<Image>();
        Label(option, "Name");
        Label(option, "Description");
        Label(option, "Ability");

        escape = Make("Escape sequence", prefabs);
        // The escape spirit is tagged "Player", whereas the Game scene's player is tagged
        // "Creature".
        var spirit = Make("Spirit", escape, tag: "Player");
        spirit.AddComponent<Rigidbody2D>();
        Add<CircleCollider2D>(spirit, "radius", 0.3f);
        Add<SpiritController>(spirit, "essenceDisplay", Label(spirit, "Essence"));
        // The exit is a radius-5 trigger tagged "Escape" at the sequence's centre.
        Add<CircleCollider2D>(Make("Exit", escape, tag: "Escape"), "isTrigger", true, "radius", 5f);
        // Four turrets at the corners of a 6 by 6 square around the exit, each firing the bullet
        // template.
        foreach (var (x, y) in new[] { (-3f, 3f), (3f, 3f), (-3f, -3f), (3f, -3f) })
            Add<Turret>(Make("Turret", escape, x, y), "projectilePrefab", bullet);

        var pain = ScriptableObject.CreateInstance<SoundGroup>();
        pain.clips = new[] { silence };
        // The arguments run tier, name, description, ability, flying, health, stamina, attack,
        // speed and size. Each tier has one morph for each ability, and only the Screech ones fly.
        Morphs = new[]
        {
            Morph(0, "Hare", "Quick on its feet, quicker to run.", SpecialAbility.AdrenalineRush, false, 20, 30, 3, 4, 0.8f),
            Morph(0, "Bat", "Flies over trees and stuns with a screech.", SpecialAbility.Screech, true, 15, 30, 3, 4, 0.7f),
            Morph(0, "Toad", "Slow and tough, it spits poison.", SpecialAbility.SpitPoison, false, 25, 25, 2, 3, 0.9f),
            Morph(1, "Wolf", "Runs its prey down.", SpecialAbility.AdrenalineRush, false, 40, 40, 5, 5, 1.2f),
            Morph(1, "Owl", "A silent flyer with a piercing cry.", SpecialAbility.Screech, true, 35, 40, 5, 5, 1.1f),
            Morph(1, "Viper", "Strikes from afar with venom.", SpecialAbility.SpitPoison, false, 45, 35, 4, 4, 1.2f),
            Morph(2, "Bear", "Nothing in the woods stands before it.", SpecialAbility.AdrenalineRush, false, 80, 50, 8, 5, 1.6f),
            Morph(2, "Wyvern", "Rules the sky over the woods.", SpecialAbility.Screech, true, 70, 50, 8, 6, 1.5f),
            Morph(2, "Basilisk", "Its venom stops hearts.", SpecialAbility.SpitPoison, false, 90, 45, 7, 5, 1.6f),
        };
        foreach (var morph in Morphs) morph.painSounds = pain;
    }

    private static MorphType Morph(int tier, string name, string description, SpecialAbility ability, bool flying,
        int health, int stamina, int attack, float speed, float size)
    {
        var morph = ScriptableObject.CreateInstance<MorphType>();
        // Set works on a ScriptableObject as well as a component; every morph gets collider radius
        // 0.5 and the blank image.
        Set(morph, "tier", tier, "morphName", name, "description", description, "ability", ability, "flying", flying,
            "maxHealth", health, "maxStamina", stamina, "baseAttack", attack, "speed", speed, "size", size,
            "colliderRadius", 0.5f, "image", blank);
        return morph;
    }

    private static Beast Creature(GameObject creature, Text abilityIndicator)
    {
        creature.AddComponent<CircleCollider2D>();
        Make("Minimap icon", creature).AddComponent<SpriteRenderer>();
        // The ability indicator is passed in because it lives on the HUD for the player but on the
        // enemy itself for enemies.
        return Add<Beast>(creature, "nametag", Label(creature, "Nametag"), "abilityIndicator", abilityIndicator,
            "morphEffectPrefab", morphEffect, "screechPrefab", screech, "poisonPrefab", poisonBall,
            "adrenalineClip", silence, "devourClips", new[] { silence }, "damageClips", new[] { silence });
    }

    private static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0,
        string tag = "Untagged", bool ui = false)
    {
        // ui gives the object a RectTransform in place of a plain Transform.
        var made = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        made.tag = tag;
        // The parent is attached before localPosition is set, so x and y are offsets from the
        // parent.
        if (parent) made.transform.parent = parent.transform;
        made.transform.localPosition = new Vector3(x, y, 0);
        return made;
    }

    private static GameObject MakeCamera(string name, string tag = "Untagged")
    {
        var camera = Make(name, tag: tag);
        // z = -10 puts the camera behind the 2D plane at z = 0.
        camera.transform.localPosition = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        return camera;
    }

    private static Text Label(GameObject parent, string name, string text = "")
    {
        var label = Make(name, parent, ui: true).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// The button's label reads its name, so Program's click command finds it by either.
    /// </summary>
    private static Button Button(GameObject parent, string name)
    {
        var button = Make(name, parent, ui: true).AddComponent<Button>();
        Label(button.gameObject, "Label", name);
        return button;
    }

    private static void ExitButton(GameObject parent)
    {
        var exit = Button(parent, "Exit");
        // The ExitGame component sits on the button itself, and its Exit method is the click
        // listener.
        exit.onClick.AddListener(exit.gameObject.AddComponent<ExitGame>().Exit);
    }

    private static ValueBar Bar(GameObject parent, string name)
    {
        var bar = Make(name, parent, ui: true);
        // Each bar has a Fill image and a Label text as children.
        return Add<ValueBar>(bar, "fill", Make("Fill", bar, ui: true).AddComponent<Image>(), "label", Label(bar, "Label"));
    }

    private static void Volume(GameObject parent, string name, string level, Action<float> setLevel)
    {
        var slider = Add<LoadSliderVolumeLevel>(Make(name, parent, ui: true), "volumeLevelName", level).GetComponent<Slider>();
        slider.onValueChanged.AddListener(setLevel);
    }

    /// <summary>
    /// AddComponent, then Set; it returns the component, so calls can be chained.
    /// </summary>
    private static T Add<T>(GameObject target, params object[] fields) where T : Component =>
        Set(target.AddComponent<T>(), fields);

    /// <summary>Sets serialized fields by name, as the inspector does.</summary>
    private static T Set<T>(T target, params object[] fields)
    {
        // Fields come in name and value pairs; an odd count throws IndexOutOfRangeException on the
        // last name.
        for (int i = 0; i < fields.Length; i += 2)
        {
            FieldInfo field = null;
            // DeclaredOnly finds each class's own private fields, so the loop climbs base types
            // until the name is found; a name found nowhere ends with type null, which throws
            // NullReferenceException.
            for (var type = target.GetType(); field == null; type = type.BaseType)
                field = type.GetField((string) fields[i], BindingFlags.Instance | BindingFlags.Public |
                                                          BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            // The value must be assignable to the field's type, or SetValue throws
            // ArgumentException: an int[] goes to essenceToEvolve, a float to tierDistance.
            field.SetValue(target, fields[i + 1]);
        }
        return target;
    }
}
