using System;
using UnityEngine;

/// <summary>
/// Turret script that fires at specified intervals
/// </summary>
public class Turret : MonoBehaviour
{
    [SerializeField] private GameObject projectilePrefab;

    [SerializeField] private float fireTimeMin = 1.2f;
    [SerializeField] private float fireTimeMax = 2.3f;

    /// <summary>
    /// Indexed by escape difficulty; the array needs one entry per difficulty or Start throws.
    /// </summary>
    [SerializeField] public float[] disableChanceByDifficulty =
        new[] {0.4f, 0.3f, 0.2f, 0.1f, 0.07f, 0.4f}; // The last index is custom mode

    /// <summary>
    /// Damage per bullet for each difficulty level, indexed the same way as the disable chances.
    /// </summary>
    [SerializeField] private int[] damageByDifficulty = new[] {1, 1, 2, 2, 3, 4}; // The last index is custom mode

    private GameObject player;

    private int damage;

    private void Start()
    {
        float chanceToDisable = disableChanceByDifficulty[StateManager.Instance.EscapeDifficulty];
        damage = damageByDifficulty[StateManager.Instance.EscapeDifficulty];

        // A turret removes itself at start with the chance for the current difficulty, such as 0.4
        // at index 0.
        if (UnityEngine.Random.Range(0f, 1f) < chanceToDisable)
        {
            Destroy(gameObject);
            return; // Disabled
        }

        player = GameObject.FindGameObjectWithTag("Player");

        // Firing runs as an async loop instead of Update, waiting a random 1.2 to 2.3 seconds
        // between shots.
        FireGun();
    }

    private async void FireGun()
    {
        while (player != null) // player != null because we don't use Destroy()
        {
            Vector3 loc = transform.position;

            // The direction is cut to 2D, and Atan2 gives the z rotation that points the bullet's
            // right axis at the player.
            Vector2 direction = (player.transform.position - loc);

            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            // Spawn Projectile
            GameObject obj = Instantiate(projectilePrefab, loc,
                Quaternion.AngleAxis(angle, Vector3.forward));

            // Set damage attribute for later calculations (e.g. bullet hitting player)
            obj.GetComponent<ProjectileVelocity>().damage = damage;

            // Cooldown
            await Awaiters.Seconds(UnityEngine.Random.Range(fireTimeMin, fireTimeMax));
        }
    }
}
