/*
 * Drives the spirit in the escape sequence: input sets its Rigidbody2D velocity each frame and the
 * main camera follows it. A projectile hit subtracts the projectile's damage from essence, briefly
 * takes control away so the spirit drifts back toward its starting point, then keeps it
 * invulnerable a little longer. Leaving a collider tagged "Escape" raises OnVictory.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Handles user input for the player
/// </summary>
public class SpiritController : MonoBehaviour
{
    // --------
    // Public parameters
    // --------
    public float speed = 1.5f;

    /// <summary>
    /// False only during the controlLossTime window after a hit.
    /// </summary>
    private bool inControl = true;

    [SerializeField] private float controlLossTime = 0.1f;
    /// <summary>
    /// Grows by 0.05 after each hit: the first hit waits 0.3 seconds, the second 0.35, the third
    /// 0.4.
    /// </summary>
    [SerializeField] private float invulnerabilityTime = 0.3f;

    // --------
    // Internal state data
    // --------
    private Rigidbody2D rb2d;
    private PlayerControls controls;
    private Camera mainCamera;
    [SerializeField] private Text essenceDisplay;

    private int essence;
    public bool invulnerable = false;
    private Vector3 start;

    public event EventHandler OnVictory;

    public int Essence
    {
        get => essence;
        set
        {
            // The popup shows the signed change: 10 to 7 shows "-3", 7 to 9 shows "+2", and no
            // change shows "+0".
            int diff = value - essence;
            essence = value;

            TextPopupsManager.Instance.ShowMessage(diff < 0 ? "-" + -diff : "+" + diff,
                transform.position, Color.yellow);

            if (essenceDisplay)
                essenceDisplay.text = "Essence: " + essence;
        }
    }

    private void Awake()
    {
        controls = new PlayerControls();
        rb2d = GetComponent<Rigidbody2D>();
        mainCamera = Camera.main;
        start = transform.position;

        controls.Enable();
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Escape"))
        {
            OnVictory?.Invoke(this, null);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // While invulnerable, projectiles are neither counted nor destroyed.
        if (!invulnerable && other.CompareTag("Projectile"))
        {
            ProjectileHit(other.GetComponent<ProjectileVelocity>());
            Destroy(other.gameObject);
        }
    }

    private async void ProjectileHit(ProjectileVelocity projectile)
    {
        Essence -= projectile.damage;
        // Control returns after controlLossTime, but invulnerability lasts for both waits
        // together.
        inControl = false;
        invulnerable = true;
        await Awaiters.Seconds(controlLossTime);
        inControl = true;
        await Awaiters.Seconds(invulnerabilityTime);
        invulnerabilityTime += 0.05f; // slowly get harder
        invulnerable = false;
    }

    /// <summary>
    /// Without control, the spirit moves at full speed toward its starting position.
    /// </summary>
    private void Update()
    {
        // Feed in movement parameter to Move command
        if (inControl)
            rb2d.velocity = controls.Gameplay.Move.ReadValue<Vector2>() * speed;
        else
            rb2d.velocity = (start - transform.position).normalized * speed;

        // Lock camera on the player
        Vector3 pos = transform.position;
        mainCamera.transform.position = new Vector3(pos.x, pos.y, mainCamera.transform.position.z);
    }

    private void OnEnable()
    {
        controls.Enable();
    }

    private void OnDisable()
    {
        controls.Disable();
    }
}
