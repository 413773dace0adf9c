using UnityEngine;

/// <summary>
/// Moves gun bullets forward
/// </summary>
public class ProjectileVelocity : MonoBehaviour {
    public float speed = 1.5f;
    public int damage = 1;

    // Start is called before the first frame update
    void Start()
    {
        // AddForce doesn't seem to work very well, so we'll just have a constant velocity
        GetComponent<Rigidbody2D>().velocity = transform.right * speed;


        // Remove the Light2D component used for lighting on Android and iOS builds
        if (Application.platform == RuntimePlatform.Android ||
            Application.platform == RuntimePlatform.IPhonePlayer)
            Destroy(GetComponent<UnityEngine.Experimental.Rendering.Universal.Light2D>());

    }

    /// <summary>
    /// Exit, not enter, is used so a bullet is removed only after passing fully through the escape
    /// collider.
    /// </summary>
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Escape"))
        {
            // Once a bullet passes through the Escape sequence collider, delete it
            // This will prevent the player from being able to push the escape collider into bullets and destroy them
            // Otherwise, the player has a safe zone at the end of the map
            Destroy(gameObject);
        }
    }
}
