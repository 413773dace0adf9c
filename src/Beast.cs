/*
 * Drives one creature in a 2D game. Each physics step pushes its Rigidbody2D toward moveDir. Its
 * health, stamina, fullness and essence points sit behind properties that clamp values and raise
 * change events. Regeneration, digestion, cooldowns, slows and the three special abilities run as
 * async loops that await Awaiters.Seconds. When two creatures collide they fight: both attack, and
 * a beast left at zero health is devoured, passing its own devoured list to the eater.
 * MorphIntoType sets speed, attack, ability, stomach size and the maximums, so stats are not
 * meaningful until it has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(SpriteRenderer))]
public class Beast : MonoBehaviour
{
    private Rigidbody2D             rb2d;
    private AudioSource             audioSource;
    private SpriteRenderer          spriteRenderer;
    [SerializeField] private Text   nametag;
    [SerializeField] private Text   abilityIndicator;
    [SerializeField] private GameObject morphEffectPrefab;
    [SerializeField] private GameObject screechPrefab;
    [SerializeField] private GameObject poisonPrefab;
    [SerializeField] private AudioClip  adrenalineClip;
    [SerializeField] private AudioClip[]    devourClips;
    [SerializeField] private AudioClip[]    damageClips;

    [SerializeField]
#pragma warning disable 0414
    private float           acceleration = 2f;
#pragma warning restore 0414
    private int             health;
    private int             maximumHealth = 100;
    private StanceType      stance;
    private int             stamina;
    private int             maximumStamina = 30;
    private int             stomachSize;
    private int             fullness;
    private int             essencePoints;
    private int             baseAttack;
    private SpecialAbility  ability;
    private string          characterName;
    private bool            flying;
    private float           speedLimit;
    
    /// <summary>
    /// Set through SetMovementDirection; FixedUpdate forces it to zero while the beast is
    /// immobilized.
    /// </summary>
    public Vector2          moveDir;
    private bool            immobilized;
    /// <summary>
    /// Counts overlapping Immobilize calls, so only the last one to finish clears the immobilized
    /// flag and the grey tint.
    /// </summary>
    private int             immobilizations;
    /// <summary>
    /// The beast that last dealt damage through InflictDamageTo; it is passed to OnDeath handlers
    /// as the killer.
    /// </summary>
    private Beast           damageSource;
    private bool            abilityOnCooldown;
    /// <summary>
    /// Lets only one of the two colliding beasts run Fight. The first collision callback primes the
    /// other beast and returns, and the other beast's callback then resolves the fight. Attack
    /// clears the flag on both sides.
    /// </summary>
    private bool            fightPrimed;
    /// <summary>
    /// Set only during the mutual attacks in Fight, so neither beast raises OnDeath before both
    /// blows land and the devourer is chosen.
    /// </summary>
    private bool            ignoreDeath;
    
    public  bool            Ascendant                {get; set;}
    public int              StomachSize
    {
        get => stomachSize;
    
        // Handlers receive the new value as the argument while the StomachSize property still
        // returns the old one.
        private set
        {
            StomachSizeChanged?.Invoke(this, value);
            stomachSize = value;
        }
    }
    public int              Fullness
    {
        get => fullness;
    
        set
        {
            // Clamped to the range 0 to stomachSize. A stomach of 50 that already holds 45 and
            // gains 30 ends at 50.
            fullness = Math.Max(Math.Min(value, stomachSize), 0);
            FullnessChanged?.Invoke(this, fullness);
        }
    }
    public  int             EssencePoints
    {
        get => essencePoints;
    
        set
        {
            essencePoints = value;
            EssencePointsChanged?.Invoke(this, value);
        }
    }
    public int              Health
    {
        get => health;
    
        set
        {
            // The popup shows the raw drop before clamping. With health 5, setting -3 shows "-8",
            // and health then becomes 0.
            if (health > value) TakeDamageEffect(health - value);
            health = Math.Max(Math.Min(maximumHealth, value), 0);
            HealthChanged?.Invoke(this, health);
            // Runs on every set, so OnDeath fires again each time health is set to zero or below,
            // unless ignoreDeath is on.
            CheckDeath();
        }
    }

    private void CheckDeath()
    {
        if (!ignoreDeath && health <= 0) OnDeath?.Invoke(this, damageSource);
    }

    public int              Stamina
    {
        get => stamina;
    
        set
        {
            stamina = Math.Max(Math.Min(maximumStamina, value), 0);
            StaminaChanged?.Invoke(this, stamina);
        }
    }

    private void TakeDamageEffect(int dmg)
    {
        TextPopupsManager.Instance.ShowMessage("-" + dmg, transform.position,
            Color.red);
        PlayRandomClip(damageClips);
    }

    private void InflictDamageTo(int damage, Beast source)
    {
        // Recorded before the health change so that CheckDeath, which runs inside the Health
        // setter, reports this source.
        damageSource = source;
        Health -= damage;
    }
    
    private string          Name
    {
        get => characterName;
        set
        {
            nametag.text = value;
            characterName = value;
        }
    }
    public  int             MaximumHealth
    {
        get => maximumHealth;
    
        private set
        {
            MaximumHealthChanged?.Invoke(this, value);
            maximumHealth = value;
        }
    }
    public int MaximumStamina
    {
        get => maximumStamina;
    
        private set
        {
            MaximumStaminaChanged?.Invoke(this, value);
            maximumStamina = value;
        }
    }

    private StanceType Stance
    {
        get => stance;
    
        set
        {
            StanceChanged?.Invoke(this, value);
            stance = value;
        }
    }

    public int Tier         {get; private set;}


    public event EventHandler<int>       HealthChanged;
    public event EventHandler<StanceType>   StanceChanged;
    public event EventHandler<int>       MaximumHealthChanged;
    public event EventHandler<int>       StaminaChanged;
    public event EventHandler<int>       MaximumStaminaChanged;
    public event EventHandler<int>       StomachSizeChanged;
    public event EventHandler<int>       FullnessChanged;
    public event EventHandler<int>       EssencePointsChanged;
    public event EventHandler<Beast>         OnDeath;
    public readonly ObservableCollection<Beast>     devoured =  new ObservableCollection<Beast>();

    private void Awake()
    {
        rb2d           = GetComponent<Rigidbody2D>();
        audioSource    = GetComponent<AudioSource>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Both loops run for the lifetime of the object and start before any morph has set real
        // stats.
        Regenerate();
        Digest();
    }

    /// <summary>
    /// Greys the sprite and freezes movement for the given number of seconds.
    /// </summary>
    private async void Immobilize(float time)
    {
        immobilized = true;
        immobilizations++;
        spriteRenderer.color = new Color(0.7f, 0.7f, 0.7f);
        await Awaiters.Seconds(time);
        // An overlapping, later immobilization keeps the creature still until it ends too.
        if (--immobilizations > 0) return;
        spriteRenderer.color = Color.white;
        immobilized = false;
    }

    private async void Slow(float time)
    {
        // Halving and then doubling stacks reversibly with Adrenaline's doubling. A limit of 4
        // drops to 2 and is restored to 4 after 5 seconds.
        speedLimit /= 2;
        acceleration /= 2;
        spriteRenderer.color = new Color(0.66f, 1f, 0.53f);
        await Awaiters.Seconds(time);
        spriteRenderer.color = Color.white;
        speedLimit *= 2;
        acceleration *= 2;
    }
    
    public void TriggerSpecialAbility()
    {
        // The flag is set before the dispatch, so a second trigger during activation or cooldown
        // is ignored.
        if(abilityOnCooldown) return;
        abilityOnCooldown = true;
        switch(ability)
        {
            case SpecialAbility.AdrenalineRush:
                Adrenaline();
                return;
            case SpecialAbility.Screech:
                Screech();
                return;
            case SpecialAbility.SpitPoison:
                SpitPoison();
                return;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
    /// <summary>
    /// For 3.5 seconds, doubles top speed and acceleration and adds 2 to baseAttack, then undoes
    /// each change. The 10-second cooldown keeps it from overlapping itself.
    /// </summary>
    private async void Adrenaline()
    {
        AbilityCooldown(10);
        PlayClip(adrenalineClip);
        speedLimit     *= 2;
        acceleration   *= 2;
        baseAttack     += 2;
        spriteRenderer.color = new Color(1f, 0.54f, 0.47f);
        await Awaiters.Seconds(3.5F);
        spriteRenderer.color = Color.white;
        speedLimit     /= 2;
        acceleration   /= 2;
        baseAttack     -= 2;
    }

    private Beast GetClosestEnemy()
    {
        Beast closest      = null;
        float distance = float.PositiveInfinity;
        // Scans colliders within 30 units. It compares squared distances, which avoids square
        // roots and keeps the same ordering. It returns null when no other beast is in range.
        foreach (var hit in Physics2D.OverlapCircleAll(transform.position, 30))
        {
            var enemy = hit.GetComponent<Beast>();
            if(enemy == null || enemy == this) continue;
            float dif = (enemy.gameObject.transform.position - transform.position).sqrMagnitude;
            if (dif < distance)
            {
                closest = enemy;
                distance = dif;
            }
        }
        return closest;
    }

    private async void Screech()
    {
        AbilityCooldown(10);
        var effect = Instantiate(screechPrefab, transform.position, Quaternion.identity);
        // Every other beast within 10 units is frozen for 1.5 seconds and takes baseAttack damage
        // credited to this beast.
        foreach (var hit in Physics2D.OverlapCircleAll(transform.position,10))
        {
            var enemy = hit.GetComponent<Beast>();
            if(enemy == null || enemy == this) continue;
            enemy.Immobilize(1.5f);
            enemy.InflictDamageTo(baseAttack, this);
        }
        await Awaiters.Seconds(2);
        Destroy(effect);
    }

    private void SpitPoison()
    {
        var target = GetClosestEnemy();
        // With no target in range the cooldown flag is released at once, so the ability can be
        // retried without waiting.
        if (!target)
        {
            abilityOnCooldown = false;
            return;
        }
        AbilityCooldown(10);
        var pos        = transform.position;
        var dir        = (target.gameObject.transform.position - pos).normalized;
        // Turns the direction into a degree angle around the Z axis, so the projectile faces the
        // target. A target straight above gives 90.
        float angle        = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        var poisonBall = Instantiate(poisonPrefab, pos,
            Quaternion.AngleAxis(angle, Vector3.forward));
        var script = poisonBall.GetComponent<BeastProjectile>();
        // Matches the projectile's size to the spitter's scale.
        poisonBall.transform.localScale *= gameObject.transform.localScale.x;
        script.OnHitBeast += OnPoisonHit;
    }

    private void OnPoisonHit(object sender, Beast target)
    {
        // The ball spawns at the spitter's position and may touch it first. Such hits are ignored
        // and the ball stays alive.
        if(target == this) return;
        (sender as BeastProjectile).OnHitBeast -= OnPoisonHit;
        Destroy((sender as BeastProjectile).gameObject);
        target.Slow(5);
        // Poison deals twice baseAttack and also halves the target's speed for 5 seconds.
        target.InflictDamageTo(baseAttack * 2, this);
    }

    private async void AbilityCooldown(int time)
    {
        // With time 10 the indicator counts down from "Cooldown: 10" to "Cooldown: 1", one step
        // per second, then shows the ability name and clears the flag.
        for(int i = time; i > 0; i--)
        {
            abilityIndicator.text = "Cooldown: " + i;
            await Awaiters.Seconds(1);
        }
        ShowAbilityName();
        abilityOnCooldown = false;
    }

    private void ShowAbilityName()
    {
        abilityIndicator.text = ToSentenceCase(ability.ToString()) +" ready.";
    }

    private static string ToSentenceCase(string str)
    {
        // Puts a space before each capital that follows a lowercase letter and lowercases that
        // capital. "AdrenalineRush" becomes "Adrenaline rush" and "SpitPoison" becomes "Spit
        // poison".
        return System.Text.RegularExpressions.Regex.Replace(str, "[a-z][A-Z]",
            m => m.Value[0] + " " + char.ToLower(m.Value[1]));
    }
    
    public event EventHandler<MorphType> OnMorph;
    public async void MorphIntoType(MorphType type)
    {
        var effect = Instantiate(morphEffectPrefab, transform.position, Quaternion.identity);
        // The beast is hidden for 1.5 seconds while the morph effect plays. The stats change only
        // after it reappears.
        gameObject.SetActive(false);
        await Awaiters.Seconds(1.5f);
        gameObject.SetActive(true);
        Name                   = type.morphName;
        MaximumStamina         = type.maxStamina;
        // The maximum is assigned before the current value, so the clamp in the Stamina and Health
        // setters uses the new limit.
        Stamina                = MaximumStamina;
        MaximumHealth          = type.maxHealth;
        // If the old health was above the new maximum, the drop shows as a damage popup. Going
        // from 100 to 60 shows "-40".
        Health                 = MaximumHealth;
        acceleration           = type.speed * type.size * 2;
        speedLimit             = type.speed;
        baseAttack             = type.baseAttack;
        ability                = type.ability;
        // Stomach capacity grows with size: size 1.5 gives (int)75, and size 0.5 gives 25.
        StomachSize            = (int) (50 * type.size);
        Fullness               = 0;
        transform.localScale   = Vector3.one * type.size;
        CircleCollider2D col   = GetComponent<CircleCollider2D>();
        col.radius             = type.colliderRadius;
        col.offset             = type.coliderOffset;
        rb2d.mass              = type.size;
        Tier                   = type.tier;
        flying                 = type.flying;
        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        // Expects at least two SpriteRenderers on this object and its children; the first two both
        // get the morph image.
        spriteRenderers[0].sprite = type.image;
        spriteRenderers[1].sprite = type.image;
        if(abilityIndicator != null) ShowAbilityName();
        damageClips            = type.painSounds.clips;
        OnMorph?.Invoke(this, type);
    }

    private void PlayClip(AudioClip clip)
    {
        audioSource.clip = clip;
        audioSource.Play();
    }

    private void PlayRandomClip(AudioClip[] clips)
    {
        // Random.Range with int arguments excludes the upper bound, so any index of the array can
        // be picked.
        PlayClip(clips[Random.Range(0, clips.Length)]);
    }

    public void SetMovementDirection(Vector2 dir)
    {
        moveDir = dir;
    }

    public void ToggleHunting()
    {
        Stance = Stance == StanceType.Hunting ? StanceType.Walking : StanceType.Hunting;
    }

    public void ToggleRunning()
    {
        if (Stance == StanceType.Running)
        {
            Stance = StanceType.Walking;
            return;
        }

        // Running is entered only with at least 2 stamina, because Regenerate drops it back to
        // walking once stamina falls below 1.
        if (stamina > 1) Stance = StanceType.Running;
    }

    private async void Regenerate()
    {
        while (true)
        {
            await Awaiters.Seconds(1);
            // Once per second, walking restores 1 health and 1 stamina. Running costs 1 stamina.
            // Hunting neither restores nor costs anything.
            switch(stance)
            {
                case StanceType.Walking:
                    ++Health;
                    ++Stamina;
                    continue;
                case StanceType.Running:
                    --Stamina;
                    if(stamina < 1) ToggleRunning();
                    continue;
            }
        }
    }
    private async void Digest()
    {
        while(true)
        {
            // Every 0.9 seconds one point of fullness turns into 1 health, 1 stamina and 1 essence
            // point. An empty stomach does nothing.
            await Awaiters.Seconds(0.9f);
            if(Fullness <= 0) continue;
            --Fullness;
            ++Health;
            ++Stamina;
            ++EssencePoints;
        }
    }
    

    private void FixedUpdate()
    {
        float stanceMod = stance == StanceType.Running ? 2f : 1f;
        // A fuller stomach gives weaker thrust. With a stomach of 50, fullness 0 gives 1.0,
        // fullness 25 gives 0.75 and fullness 50 gives 0.5.
        float fullMod   = 0.5f + (stomachSize - fullness) / (stomachSize * 2f);
        float speedMax  = speedLimit * stanceMod;
        if(immobilized) moveDir = Vector2.zero;
        if (moveDir != Vector2.zero)
            rb2d.AddForce(fullMod * acceleration * stanceMod * moveDir.normalized);
        else
            rb2d.AddForce(-rb2d.velocity * 6);
        // Above the top speed, which running doubles, an opposing force is added instead of
        // clamping the velocity directly.
        if (rb2d.velocity.sqrMagnitude > speedMax * speedMax)
            rb2d.AddForce(-rb2d.velocity * 4);
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        if (flying && col.gameObject.CompareTag("Tree"))
        {
            // Flying beasts pass through objects tagged Tree, because this collider pair is
            // ignored for later contacts.
            Physics2D.IgnoreCollision(GetComponent<Collider2D>(), col.collider);
            return;
        }

        if (col.gameObject.CompareTag("Creature"))
        {
            Fight(col.gameObject.GetComponent<Beast>());
        }
    }

    private void Fight(Beast target)
    {
        if (!fightPrimed)
        {
            target.fightPrimed = true;
            return;
        }
        ignoreDeath          = true;
        target.ignoreDeath   = true;
        Attack(target);
        target.Attack(this);
        ignoreDeath = false;
        target.ignoreDeath = false;
        // If both blows are fatal, a coin flip picks the devourer. Otherwise the survivor eats the
        // beast left at zero health. If neither is at zero, nothing more happens.
        if (target.health <= 0 && health <= 0)
        {
            if (Random.Range(0, 2) == 1) Devour(target);
            else target.Devour(this);
        }
        else if(target.health <= 0) Devour(target);
        else if(health <= 0) target.Devour(this);
    }

    public AttackType GetAttack()
    {
        AttackType currentType = new AttackType();
        // Below 5 stamina the beast makes a weak attack. While hunting with 6 or more stamina it
        // makes a strong attack. Otherwise it makes a normal attack. With baseAttack 4 these deal
        // 4, 12 and 8 damage.
        if (stamina < 5)
        {
            currentType.staminaCost = 2;
            currentType.damage      = baseAttack;
            currentType.name        = "Weak Attack";
        }
        else if (stance == StanceType.Hunting && stamina >= 6)
        {
            currentType.staminaCost = 6;
            currentType.damage      = 3 * baseAttack;
            currentType.name          = "Strong Attack";
        }
        else
        {
            currentType.staminaCost = 5;
            currentType.damage      = 2 * baseAttack;
            currentType.name          = "Attack";
        }
        return currentType;
    }
    private void Attack(Beast target)
    {
        fightPrimed       = false;
        Vector3 difVector = target.transform.position - transform.position;
        var targetRb2d    = target.GetComponent<Rigidbody2D>();
        var currentType   = GetAttack();
        TextPopupsManager.Instance.ShowMessage(currentType.name, transform.position + new Vector3(-0.5F, -0.5F, 0),
            Color.yellow);
        Stamina -= currentType.staminaCost;
        target.InflictDamageTo(currentType.damage, this);
        // The push runs from attacker to target. The offset is not normalized, so a normal attack
        // of damage 8 pushes with 48 times the offset.
        targetRb2d.AddForce((6 * currentType.damage) * difVector);
    }
    
    public Beast DevouredBy {get; private set;}
    public bool AbilityOnCooldown => abilityOnCooldown;

    private void Devour(Beast target)
    {
        // Fullness rises by ten for each tier plus one. A tier 2 prey adds 30 before the stomach
        // clamp.
        Fullness += (target.Tier + 1) * 10;
        target.Health = 0;
        PlayRandomClip(devourClips);
        devoured.Add(target);
        target.DevouredBy = this;
        // Iterates over a copy, because removing items from target.devoured while enumerating it
        // directly would throw. Everything the prey had eaten passes to this beast.
        foreach (Beast beast in new List<Beast>(target.devoured))
        {
            devoured.Add(beast);
            beast.DevouredBy = this;
            target.devoured.Remove(beast);
        }
    }
    public event EventHandler<Beast> OnPermanentlyDevour;
    
    public void PermanentlyDevour(Beast target)
    {
        // Essence is worth fifty for each tier plus one: 50 for tier 0 and 150 for tier 2.
        EssencePoints += (target.Tier + 1) * 50;
        OnPermanentlyDevour?.Invoke(this, target);
    }
}
