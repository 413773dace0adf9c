/*
 * Moves a UI image around its starting anchored position and removes it according to its state.
 * Update steps toward wanderLoc at wanderSpeed units per second. On arrival, a captive spirit
 * picks a new point, an escaped one is destroyed and a dissolving one fades out in place. Escape
 * and Dissolve each double the speed and set a new destination and state.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Image))]
public class SpriteUIMovement : MonoBehaviour
{
    [SerializeField] private Vector2 wanderDist;
    [SerializeField] private float wanderSpeed;

    public Beast beast;

    RectTransform rt;
    private Image image;
    Vector2 startLoc;

    public Vector2 wanderLoc;

    private SpiritState state;
    [SerializeField] private float dissolveRate = 0.2f;
    // Start is called before the first frame update
    void Start()
    {
        rt = GetComponent<RectTransform>();
        startLoc = rt.anchoredPosition;
        image = GetComponent<Image>();
    }

    void PickWanderPoint()
    {
        // Each axis is offset within ±wanderDist, so wanderDist (50, 20) keeps points inside a 100
        // by 40 box centred on startLoc.
        wanderLoc = new Vector2(startLoc.x + Random.Range(-wanderDist.x, wanderDist.x), startLoc.y + Random.Range(-wanderDist.y, wanderDist.y));
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 displacement = wanderLoc - rt.anchoredPosition;
        if (displacement.sqrMagnitude > 1)
        {
            rt.anchoredPosition += displacement.normalized * (Time.deltaTime * wanderSpeed);
        }
        else
        {
            switch (state)
            {
                default:
                    return;
                case SpiritState.Escaped:
                    Destroy(gameObject);
                    return;
                case SpiritState.Captive:
                    PickWanderPoint();
                    break;
                case SpiritState.Dissolving:
                    var color = image.color;
                    // Fading happens only once the image has reached startLoc; at a dissolveRate
                    // of 0.2, an opaque image takes 5 s to reach zero alpha.
                    image.color = new Color(color.r, color.g, color.b, color.a - Time.deltaTime * dissolveRate);
                    if(color.a <= 0)
                    {
                        Destroy(gameObject);
                    }
                    break;
                    
            }
        }
    }


    public void Escape()
    {
        wanderSpeed *= 2;
        wanderLoc = new Vector2(200, 200);
        state = SpiritState.Escaped;
    }

    public void Dissolve()
    {
        wanderSpeed *= 2;
        wanderLoc = startLoc;
        state = SpiritState.Dissolving;
    }
}
