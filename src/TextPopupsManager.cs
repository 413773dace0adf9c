/*
 * Persists as a single instance across scenes and spawns text popups at given positions. Each
 * popup gets the shared speed and fade time, plus a vector with y set to 1 and x random in
 * -0.2..0.2, so popups shown together differ slightly.
 */
using UnityEngine;

public class TextPopupsManager : MonoBehaviour
{
    public static TextPopupsManager Instance { get; private set; }
    public GameObject textPrefab;

    public float textSpeed = 1, fadeTime = 1.25f;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {


            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public void ShowMessage(string msg, Vector2 location, Color color)
    {
        GameObject instance = Instantiate(textPrefab, location, Quaternion.identity);

        instance.GetComponent<TextPopup>().Initialize(msg, textSpeed, new Vector2(Random.Range(-0.2f, 0.2f), 1), color, fadeTime);
    }
}
