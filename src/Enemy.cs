using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Logic that defines enemy behavior
/// </summary>
public class Enemy : MonoBehaviour
{
    [SerializeField] private MorphType initialType;
    [SerializeField] private float engagementRange = 7f;
    [SerializeField] private float abilityRange = 3f;

    private Beast beast;
    [SerializeField] private ValueBar healthBar;

    private float engagementRangeSquared;
    private float abilityRangeSquared;
    private Vector3 spawnLocation;

    private Beast target;
    private Vector3 wanderLoc;
    [SerializeField] private GameObject mapSpiritPrefab;

    private float thinkTime;
    private bool hardAi;

    private void Awake()
    {
        beast = GetComponent<Beast>();

        // Bind health bar UI
        beast.HealthChanged += (sender, value) => healthBar.SetValue(value);
        beast.MaximumHealthChanged += (sender, value) => healthBar.SetMax(value);
        healthBar.SetMax(beast.MaximumHealth);

        spawnLocation = transform.position;

        // Die on death
        beast.OnDeath += (sender, args) => StartRespawn();

        // Comparing squared distances avoids a square root each frame; a 7 unit range becomes 49.
        engagementRangeSquared = engagementRange * engagementRange;
        abilityRangeSquared = abilityRange * abilityRange;

        // Each enemy thinks every 1 to 2 seconds, so enemies spawned together do not all re-target
        // on the same frame.
        thinkTime = Random.Range(1f, 2f);

        Think();
    }

    private async void StartRespawn()
    {
        gameObject.SetActive(false);

        // The enemy stays inactive for 40 to 80 seconds before leaving its devourer's stomach.
        await Awaiters.Seconds(Random.Range(40f, 80f));
        
        // In case the player rescued this enemy, get it out of the player
        beast.DevouredBy.devoured.Remove(beast);


        await Awaiters.Seconds(5f);
        
        // An ascendant devourer keeps the enemy for good; otherwise a map spirit carries it back
        // to its spawn point, which calls Respawn on arrival.
        if (beast.DevouredBy.Ascendant) 
            beast.DevouredBy.PermanentlyDevour(beast);
        else
        {
            // Go back to map, and respawn
            GameObject mapSpiritObj = Instantiate(mapSpiritPrefab, beast.DevouredBy.transform.position,
                Quaternion.identity);
            MapSpirit mapSpirit = mapSpiritObj.GetComponent<MapSpirit>();
            mapSpirit.StartTrip(spawnLocation, Respawn);
        }


    }
    
    private void Respawn()
    {
        // Respawn beast at starting location
        gameObject.SetActive(true);
        transform.position = spawnLocation;

        beast.MorphIntoType(initialType);
    }

    private void Start()
    {
        // The morph is chosen by spawn position here, replacing the inspector value, and Respawn
        // reuses it.
        initialType = MorphManager.Instance.GetMorphTypeForEnemy(transform.position);

        beast.MorphIntoType(initialType);
    }

    /// <summary>
    /// AI logic
    /// </summary>
    async void Think()
    {
        while (true)
        {
            await Awaiters.Seconds(thinkTime);

            // Find closest beast
            Beast[] beasts = GameObject.FindGameObjectsWithTag("Creature")
                .Select(obj => obj.GetComponent<Beast>())
                .OrderBy(bst => (bst.gameObject.transform.position - transform.position).sqrMagnitude)
                .ToArray();

            hardAi = StateManager.Instance.HardMode;

            // With one or no tagged creatures there is nothing to chase, and the previous target
            // and wander point are kept.
            if (beasts.Length > 1)
            {
                // Index 0 is the closest creature, which is this enemy itself at distance zero, so
                // the nearest other creature is at index 1.
                target = beasts[1];
                if ((target.transform.position - transform.position).sqrMagnitude > engagementRangeSquared)
                {
                    target = null;

                    // Move randomly
                    Vector3 loc = transform.position;
                    // The integer overload of Random.Range excludes the upper bound, so each
                    // offset is -2, -1, 0 or 1.
                    wanderLoc = new Vector3(loc.x + Random.Range(-2, 2), 
                        loc.y + Random.Range(-2, 2), loc.z);


                }

            }

        }
    }

    private bool ShouldFlee(Beast target)
    {
        if (hardAi)
        {
            // Simple algorithm to decide whether or not the Beast should flee
            AttackType targetAttack = target.GetAttack();
            AttackType myAttack = beast.GetAttack();

            // Rounded up to whole hits; with 10 health against 3 damage this is 4 hits, and damage
            // of zero would throw.
            int myTicksToKill = (beast.Health + targetAttack.damage - 1) / targetAttack.damage;
            int theirTicksToKill = (target.Health + myAttack.damage - 1) / myAttack.damage;

            // Only a strictly faster loss flees, so equal hit counts keep attacking.
            return myTicksToKill < theirTicksToKill;
        }
        
        // Run if lower tier, or if same tier and lower health
        return target.Tier > beast.Tier || (target.Tier == beast.Tier && target.Health > beast.Health);
    }

    // Update is called once per frame
    void Update()
    {
        if (target)
        {
            // Get distance to target
            float distance = (target.transform.position - transform.position).sqrMagnitude;
            if (distance < engagementRangeSquared)
            {
                // Move to target / or away
                beast.moveDir = target.transform.position - transform.position;
                // Reversing the direction vector turns the chase into a flight along the same
                // line.
                if (ShouldFlee(target))
                    beast.moveDir *= -1;

                if (hardAi)
                {
                    // Activate ability if it's enabled
                    if (!beast.AbilityOnCooldown && distance < abilityRangeSquared)
                    {
                        beast.TriggerSpecialAbility();
                    }
                }

            }
        }
        else
        {
            // Without a target the enemy heads for the last wander point picked by Think.
            beast.moveDir = wanderLoc - transform.position;
        }
    }
}
