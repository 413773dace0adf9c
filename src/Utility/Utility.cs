/*
 * Standalone Unity components for HUD bars, camera tracking, Light2D changes and short-lived
 * effects. Most act in Update and scale each step by Time.deltaTime, so rates hold across frame
 * rates; one reacts to a death event instead. The camera components copy this object's x and y
 * onto the main camera. The growth and popup components remove themselves when their time runs
 * out.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.UI;

public class ValueBar : MonoBehaviour
{
    private int val;
    private int max;

    [SerializeField]
    private Image fill;
    [SerializeField]
    private Text label;

    private float targetFillAmount;

    private void UpdateUI()
    {
        label.text = val + "/" + max;

        // A max of 0 gives an empty bar instead of dividing by zero; otherwise 3 of 4 gives 0.75.
        if (max == 0) {
            targetFillAmount = 0;
        } else {
            targetFillAmount = val / (float)max;
        }
    }

    private void Update()
    {
        // The fill closes its remaining gap times deltaTime each frame, so it eases in: fill 1,
        // target 0.5, deltaTime 0.02 lowers it by 0.01.
        var deltaFill = fill.fillAmount - targetFillAmount;
        fill.fillAmount -= deltaFill * Time.deltaTime;
    }
    
    public void SetValue(int value)
    {
        val = value;
        UpdateUI();
    }

    public void SetMax(int value)
    {
        max = value;
        UpdateUI();
    }
}

public class CameraFollow : MonoBehaviour {

    private Camera ownedCamera;
    private float rate;
    private float originalSize;

    private void Awake() {
        ownedCamera = Camera.main;
    }

    private void Update()
    {
        // Pan camera position
        var cameraTransform = ownedCamera.transform;
        var position = transform.position;
        // The camera keeps its own z, so it stays at its depth while taking this object's x and y.
        cameraTransform.position = new Vector3(position.x, position.y, cameraTransform.position.z);
    }
}

[RequireComponent(typeof(Light2D))]
public class DayCycle : MonoBehaviour
{
    [SerializeField]
    private float maxLight = 0.6f;
    [SerializeField]
    private float minLight = 0.03f;
    [SerializeField]
    private float cycleTime = 200;
    private float direction = -1;
    private Light2D globalLight;
    
    private float changePerSecond;

    private void Start()
    {
        globalLight = GetComponent<Light2D>();
        globalLight.intensity = maxLight;
        
        // One sweep between the bounds takes cycleTime seconds: with the defaults, (0.6 - 0.03) /
        // 200 = 0.00285 per second, dimming first because direction starts at -1.
        changePerSecond = (maxLight - minLight) / cycleTime;
    }

    private void Update()
    {
        globalLight.intensity += changePerSecond * Time.deltaTime * direction;
        // Direction flips only after a bound is crossed, so intensity can pass it by one frame's
        // step.
        if (globalLight.intensity > maxLight || globalLight.intensity < minLight) {
            direction *= -1;
        }
    }
}

public class DissolveOnDeath : MonoBehaviour
{
    [SerializeField] private GameObject dissolveVfxPrefab;

    private void Start()
    {
        GetComponent<Beast>().OnDeath += (source, beast) => Dissolve();
    }

    private void Dissolve()
    {
        var myTransform = transform;
        var position = myTransform.position;
        var dissolveVfx = Instantiate(
            dissolveVfxPrefab,
            position,
            myTransform.rotation);
        // The effect copies this object's sprite, position, rotation and scale, so it appears in
        // its place.
        var dissolveVfxRenderer = dissolveVfx.GetComponent<SpriteRenderer>();
        dissolveVfxRenderer.sprite = GetComponent<SpriteRenderer>().sprite;

        dissolveVfx.transform.localScale = myTransform.localScale;
    }
}

public class FadingLight : MonoBehaviour
{
    [SerializeField]
    private float fadeTime;

    private Light2D light2D;

    private void Start()
    {
        light2D = GetComponent<Light2D>();
    }

    private void Update()
    {
        // A light at intensity 1 reaches 0 after fadeTime seconds.
        light2D.intensity -= Time.deltaTime / fadeTime;
    }
}

public class IncreaseInSize : MonoBehaviour
{
    public float animateTime;
    public float goalSize;

    private float timeExisted;
    private Vector3 originalSize;

    private void Start()
    {
        originalSize = gameObject.transform.localScale;
        timeExisted = 0;
    }

    private void Update()
    {
        timeExisted += Time.deltaTime;
        if (timeExisted > animateTime) {
            // Only this component is removed; the object keeps the last frame's scale, just below
            // the goal.
            Destroy(this);
            return;
        }

        // Scale grows linearly from zero: with animateTime 2 and goalSize 3, after 1 second it is
        // 1.5 times the original.
        gameObject.transform.localScale = originalSize * goalSize * (timeExisted / animateTime);
    }
}

public class PanCameraTo : MonoBehaviour
{
    private Camera panCamera;
    private float rate;
    private float originalSize;

    public async Task StartAnimation(float time, float endSize)
    {
        panCamera = Camera.main;
        originalSize = panCamera.orthographicSize;
        // Size shrinks linearly to endSize over time seconds: size 10, endSize 4, time 3 gives 2
        // per second.
        rate = (originalSize - endSize) / time;
        await Awaiters.Seconds(time);
        End();
    }

    private void Update()
    {
        // Pan camera position
        var cameraTransform = panCamera.transform;
        var position = transform.position;
        cameraTransform.position = new Vector3(position.x, position.y, cameraTransform.position.z);

        panCamera.orthographicSize -= rate * Time.deltaTime;
        // At the end time, or once the size reaches zero, the starting size is restored and the
        // component is removed.
        if (panCamera.orthographicSize <= 0) {
            End();
        }
    }

    private void End()
    {
        panCamera.orthographicSize = originalSize;
        Destroy(this);
    }
}

public class TextPopup : MonoBehaviour
{
    public float speed;
    public Text uiText;
    public Vector2 direction;
    public float fadeTime;

    private float startTime;

    private void Start()
    {
        // Captures the full duration so the alpha ratio starts at 1.
        startTime = fadeTime;
    }

    private void Update()
    {
        // Tick down fadeTime
        fadeTime -= Time.deltaTime;

        transform.Translate(Time.deltaTime * speed * direction);

        // lerp alpha color
        var color = uiText.color;
        // Alpha is the fraction of time left: 0.5 of 2 seconds gives 0.25.
        color.a = fadeTime / startTime;
        uiText.color = color;

        if (fadeTime <= 0) {
            Destroy(this.gameObject);
        }
    }

    public void Initialize(string text, float speed, Vector2 direction, Color color, float fadeTime)
    {
        this.speed = speed;
        this.direction = direction;
        uiText.text = text;
        uiText.color = color;
        this.fadeTime = fadeTime;

        startTime = fadeTime;
    }
}

namespace Utility
{
    public class DebugTimescale : MonoBehaviour
    {
        /// <summary>
        /// Logs the time scale every frame, then resets it to 1, undoing any change made since the
        /// previous frame.
        /// </summary>
        private void Update()
        {
            Debug.Log(Time.timeScale);
            Time.timeScale = 1.0f;
        }
    }
}
