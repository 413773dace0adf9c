/*
 * Connects the player's Beast to input, the HUD and the respawn cycle. Awake creates the input
 * actions, subscribes to the Beast's devoured collection and morph events, then binds the value
 * bars and input callbacks; Start morphs into the initial type and records the spawn point. Each
 * add or remove in the devoured collection creates or retires a spirit indicator, and a removal
 * escapes or dissolves depending on whether the beast is ascendant. Essence changes can open the
 * evolution picker or, above 1500, start victory, and StartRespawn sends a map spirit home whose
 * callback restores the beast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Handles user input for the player
/// </summary>
public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// One indicator per devoured beast, added in AddSpirit and looked up by beast in FindSpirit.
    /// </summary>
    private readonly List<SpriteUIMovement> spirits = new();

    // --------
    // Internal state data
    // --------
    private GameObject mainCamera;
    [SerializeField] private GameObject minimapCamera;
    private PlayerControls controls;
    private Vector3 spawnLocation;

    // --------
    // Shorthands for components used
    // --------
    private Beast beast;
    [SerializeField] private ValueBar healthBar;
    [SerializeField] private ValueBar staminaBar;
    [SerializeField] private ValueBar fullnessBar;
    [SerializeField] private Text stanceIndicator;
    [SerializeField] private Text essenceIndicator;
    [SerializeField] private GameObject uiSpiritIndicator;
    [SerializeField] private GameObject spiritZone;
    [SerializeField] private MorphType initialType;
    [SerializeField] private EvolutionPicker evolutionPicker;
    [SerializeField] private GameObject mapSpiritPrefab;

    /// <summary>
    /// Set after the first ascension is reported, so FirstPlayerAscension runs at most once for
    /// this controller even if the top tier is reached again.
    /// </summary>
    private bool ascended;

    private void Awake()
    {
        // Initialize controls
        controls = new PlayerControls();

        // Find camera in the scene
        mainCamera = Camera.main!.gameObject;

        beast = GetComponent<Beast>();
        // Every add or remove in the devoured collection goes to StomachChange, which keeps the
        // spirit indicators in step with it.
        beast.devoured.CollectionChanged += (sender, args) => StomachChange(args);
        beast.OnMorph += (sender, type) => OnMorph(type);

        InitUi();
        InitControls();

        // Debug commands
        IngameDebugConsole.DebugLogConsole.AddCommandInstance("evolve", "Causes the player to evolve",
            "Evolve", this);
    }

    /// <summary>
    /// Checks whether the given type is the highest the world has to offer, and increments current progress if true
    /// </summary>
    /// <param name="type"></param>
    private void OnMorph(MorphType type)
    {
        // Continues only when the morph's tier is at least the highest tier available; with a
        // highest tier of 4, a tier 3 morph returns here and a tier 4 morph marks the beast
        // ascendant.
        if (MorphManager.Instance.GetHighestTier() > type.tier)
            return;

        // Highest tier morph found
        beast.Ascendant = true;

        // Persist statistics
        if (ascended)
            return;
        StateManager.Instance.FirstPlayerAscension();
        ascended = true;
    }

    private void StomachChange(System.Collections.Specialized.NotifyCollectionChangedEventArgs change)
    {
        if (change.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
        {
            // Each new item is cast to Beast, so the devoured collection is expected to hold only
            // Beast objects.
            foreach (Beast b in change.NewItems)
            {
                AddSpirit(b);
            }
        }
        else if (change.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
        {
            // The ascendant check is made per removal, so the same removal dissolves the indicator
            // after ascension but lets it escape before.
            foreach (Beast b in change.OldItems!)
            {
                // If this player is ascendant, permanently ascend the beast
                // Otherwise, just update UI
                if (beast.Ascendant)
                    StomachDevourer(b);
                else
                    RemoveSpirit(b);
            }
        }
    }

    /// <summary>
    /// Returns the first indicator whose beast matches, or null when none does.
    /// </summary>
    private SpriteUIMovement FindSpirit(Beast target) =>
        spirits.FirstOrDefault(spirit => spirit.beast == target);

    private void AddSpirit(Beast targetBeast)
    {
        GameObject obj = Instantiate(uiSpiritIndicator, Vector3.zero, Quaternion.identity,
            spiritZone.transform);
        // Places the new indicator at (0, -12) relative to its anchor inside the spirit zone.
        obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -12);
        SpriteUIMovement uiMovement = obj.GetComponent<SpriteUIMovement>();
        uiMovement.beast = targetBeast;

        spirits.Add(uiMovement);
    }

    private void RemoveSpirit(Beast targetBeast)
    {
        SpriteUIMovement spirit = FindSpirit(targetBeast);
        spirits.Remove(spirit);
        // The indicator is dropped from the list before Escape, so later lookups no longer find
        // it.
        spirit.Escape();
    }

    private void StomachDevourer(Beast beastToDevour)
    {
        SpriteUIMovement spirit = FindSpirit(beastToDevour);
        spirits.Remove(spirit);
        spirit.Dissolve();
    }

    private void InitUi()
    {
        // Connect Beast instance to UI by linking events
        beast.HealthChanged += (obj, value) => healthBar.SetValue(value);
        beast.MaximumHealthChanged += (obj, value) => healthBar.SetMax(value);
        // Each SetMax call seeds a bar with the current value, because the handlers above only see
        // later changes.
        healthBar.SetMax(beast.MaximumHealth);

        beast.StaminaChanged += (obj, value) => staminaBar.SetValue(value);
        beast.MaximumStaminaChanged += (obj, value) => staminaBar.SetMax(value);
        staminaBar.SetMax(beast.MaximumStamina);

        beast.FullnessChanged += (obj, value) => fullnessBar.SetValue(value);
        beast.StomachSizeChanged += (obj, value) => fullnessBar.SetMax(value);
        fullnessBar.SetMax(beast.StomachSize);

        beast.StanceChanged += (obj, value) => { stanceIndicator.text = value.ToString(); };

        beast.EssencePointsChanged += (obj, value) => ChangeEssence(value);

        beast.OnDeath += (obj, killer) => OnDeath(killer);
    }

    private void OnDeath(Beast killer)
    {
        StateManager.Instance.OnPlayerDeath(beast, this, killer);
    }

    private void InitControls()
    {
        controls.Gameplay.HuntStance.performed += ctx => beast.ToggleHunting();
        controls.Gameplay.RunStance.performed += ctx => beast.ToggleRunning();
        controls.Gameplay.SpecialAbility.performed += ctx => beast.TriggerSpecialAbility();

        controls.Enable();
    }

    private void ChangeEssence(int value)
    {
        essenceIndicator.text = $"Essence: {value}";

        // Checked on every essence change; Evolve then sets essence to 0 and shows the picker.
        if (MorphManager.Instance.CanEvolve(beast))
            Evolve();

        // Strictly greater: 1500 essence does not win, 1501 does; input is disabled before victory
        // starts.
        if (value > 1500)
        {
            controls.Disable();
            StateManager.Instance.StartVictory();
        }
    }

    private void Evolve()
    {
        beast.EssencePoints = 0;

        evolutionPicker.gameObject.SetActive(true);
        // Offers the next tier up, so a tier 2 beast is shown tier 3 choices.
        evolutionPicker.SetTier(beast.Tier + 1);
    }

    private void Start()
    {
        beast.MorphIntoType(initialType);

        spawnLocation = transform.position;
    }


    /// <summary>
    /// Respawn on death
    /// </summary>
    public void StartRespawn()
    {
        // Remove this object from DevourObject
        beast.DevouredBy.devoured.Remove(beast);
        // The map spirit starts at the position of the beast that devoured the player.
        GameObject mapSpiritObj = Instantiate(mapSpiritPrefab, beast.DevouredBy.transform.position, Quaternion.identity);
        MapSpirit mapSpirit = mapSpiritObj.GetComponent<MapSpirit>();
        // Makes the camera track the map spirit during its trip.
        mapSpirit.gameObject.AddComponent<CameraFollow>();
        // Respawn is handed in as the callback for when the trip reaches the spawn location.
        mapSpirit.StartTrip(spawnLocation, Respawn);
    }
    
    private void Respawn()
    {
        // Moves the player to the spawn point before reactivating it, then empties the stomach and
        // refills health and stamina to their maximums.
        gameObject.transform.position = spawnLocation;
        gameObject.SetActive(true);
        beast.Fullness = 0;
        beast.Health = beast.MaximumHealth;
        beast.Stamina = beast.MaximumStamina;

        // Shows the evolution picker again after every respawn.
        evolutionPicker.gameObject.SetActive(true);
    }

    private void Update()
    {
        // Feed in movement parameter to Move command
        Vector2 moveVector = controls.Gameplay.Move.ReadValue<Vector2>();
        // Input is read every frame and passed on, so releasing the stick sends a zero vector.
        beast.SetMovementDirection(moveVector);

        // Lock camera on the player
        Vector3 pos = transform.position;
        // Both cameras follow x and y only and keep their own z depth.
        mainCamera.transform.position = new Vector3(pos.x, pos.y, mainCamera.transform.position.z);
        minimapCamera.transform.position = new Vector3(pos.x, pos.y, minimapCamera.transform.position.z);
    }

    /// <summary>
    /// Pairs with OnDisable so input stops while the player object is inactive and resumes when it
    /// is enabled again.
    /// </summary>
    private void OnEnable()
    {
        controls.Enable();
    }

    private void OnDisable()
    {
        controls.Disable();
    }
}
