/*
 * Plays story passages line by line, typing each character while an AudioSource plays.
 * StartInterlude activates the object, stores the lines and an optional end action, and types the
 * first line; activating it makes OnEnable enable input and take a StateManager pause. Continue is
 * fired by the Start action or a tap and moves through the lines until EndInterlude hides the
 * object and runs the end action. lineDone and hitContinue let the async typing loop respond to
 * input that arrives while a line is still being typed.
 */
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InterludeController : MonoBehaviour
{
    private Text interludeText;
    private Text controlsText;
    [SerializeField] private int delayMs = 125;
    [SerializeField] private EventTrigger tap;

    [SerializeField] private GameObject evolutionPicker;

    private AudioSource audioSource;

    private PlayerControls controls;

    private delegate void ContinueFunction();

    private string[] lines;
    private int currentLine;
    private bool lineDone;
    private bool hitContinue;
    private bool tapEnabled;
    private ContinueFunction onInterludeEnd;


    void Awake()
    {
        Text[] texts = GetComponentsInChildren<Text>();
        // Relies on child order: the first Text is the narration and the second is the continue
        // prompt, which stays hidden until a line has rested.
        interludeText = texts[0];
        controlsText = texts[1];
        controlsText.gameObject.SetActive(false);

        audioSource = GetComponent<AudioSource>();
        audioSource.Pause();

        controls = new PlayerControls();
        controls.Gameplay.Start.performed += ctx => Continue();
        controls.Enable();

        // The intro plays as soon as this object wakes, and its end action opens the evolution
        // picker.
        StartIntro();
    }

    private void StartIntro()
    {
        StartInterlude(new[]
        {
            "Welcome mortal.",
            "I would ask your name, but in light of recent events, it doesn’t really matter.",
            "I am sorry to tell you, but you died.",
            "How it happened no longer means anything.",
            "Whats important is that death is not the end.",
            "Your spirit has found its way here, to the Dark Woods. A place between places ruled by no one, subject only to the laws of nature.",
            "But be warned, you are not the only one here. Do not expect the niceties of your peaceful world to hold here.",
            "This is a place of predator and prey.",
            "Those larger than you will try to devour you and those smaller will flee.",
            "If you wish to grow stronger, you will need to catch them.",
            "There is one more thing. It is rather important.",
            "Your human form is gone.",
            "But don’t worry, you will have something better in no time at all.",
            "At first, you may be weak, but as you gather essence you will attain greater and greater forms.",
            "I eagerly await to see how far you will rise or fall.",
        }, ContinueMainGame);
    }

    public void StartFirstDeathInterlude()
    {
        StartInterlude(new[]
        {
            "It seems you have died again.",
            "But your spirit still persists, for now at least.",
            "Do try to escape before long. Otherwise you might not like the consequences.",
        });
    }

    public void StartAscensionInterlude()
    {
        StartInterlude(new[]
        {
            "Now then, this is something quite special.",
            "I admit, I did not expect you to advance so far.",
            "But here you are, at the threshold of Ascendancy.",
            "Previously, you consumed but the tiniest sliver of your preys essence before they escaped.",
            "But now you can do so much more",
            "Let them escape no more, catch them and devour all of their essence until nothing remains.",
            "Once you have collected a massive amount of essence, then, you may escape this place.",
        });
    }

    public void StartVictoryInterlude()
    {
        StartInterlude(new[]
        {
            "Finally.",
            "Someone truly worthy has emerged.",
            "Now gather the power within you",
            "Now is the moment of Ascension.",
            "At last, you will be",
            "One of us.",
        }, EndGame);
    }

    private void EndGame()
    {
        SceneManager.LoadScene("Credits");
    }

    /// <summary>
    /// interludeLines needs at least one entry because the first line is shown at once; endAction
    /// defaults to null, so a passage without one just closes and lets play resume.
    /// </summary>
    private void StartInterlude(string[] interludeLines, ContinueFunction endAction = null)
    {
        gameObject.SetActive(true);

        lines = interludeLines;
        onInterludeEnd = endAction;

        currentLine = 0;

        SetInstructions();

        DisplayLine(lines[0]);
    }

    private void SetInstructions()
    {
        //if android or ios, enable tap to continue
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.Android)
        {
            controlsText.text = "Tap to continue.";
            // The click entry is added by the first interlude only, so one tap continues once.
            if (!tapEnabled) EnableTap();
        }
        else if (Gamepad.current != null)
        {
            controlsText.text = "Press START continue.";
        }
    }

    private void EnableTap()
    {
        // Registers a PointerClick callback on the tap EventTrigger, so a click or tap on the area
        // it covers calls Continue.
        EventTrigger.Entry pointerClick = new EventTrigger.Entry()
            { eventID = EventTriggerType.PointerClick, callback = new EventTrigger.TriggerEvent() };
        pointerClick.callback.AddListener(ctx => Continue());

        tap.triggers.Add(pointerClick);
        tapEnabled = true;
    }

    private async void DisplayLine(string line)
    {
        lineDone = false;

        // Prefilling with spaces gives the text the full line's length from the start, so each
        // character can be swapped in at its own index.
        interludeText.text = new string(' ', line.Length);

        StringBuilder text = new StringBuilder(interludeText.text);

        audioSource.UnPause();

        for (int i = 0; i < line.Length; i++)
        {
            // A Continue press during typing only sets hitContinue. The loop sees it before the
            // next character, marks the line done and calls Continue again, which moves straight
            // on to the next line.
            if (hitContinue)
            {
                lineDone = true;
                Continue();
                return;
            }

            text[i] = line[i];
            interludeText.text = text.ToString();
            // delayMs is in milliseconds: the default 125 gives 0.125 s per character, so a
            // 40-character line takes 5 s to type.
            await Awaiters.SecondsRealtime(delayMs / 1000f);
        }

        lineDone = true;

        // The sound pauses 3 s after typing ends and the prompt appears 2 s after that. Both steps
        // check lineDone again because a Continue in between may already have started the next
        // line, which resets it.
        await Awaiters.SecondsRealtime(3f);

        if (lineDone) audioSource.Pause();

        await Awaiters.SecondsRealtime(2f);

        if (lineDone) controlsText.gameObject.SetActive(true);
    }

    private void Continue()
    {
        if (!lineDone)
        {
            hitContinue = true;
            return;
        }

        // Clearing hitContinue here stops a skip from carrying over into the next line's typing
        // loop.
        hitContinue = false;

        controlsText.gameObject.SetActive(false);
        currentLine++;

        if (currentLine < lines.Length)
        {
            DisplayLine(lines[currentLine]);
        }
        else
        {
            EndInterlude();
        }
    }

    private void EndInterlude()
    {
        // The object is hidden before the end action runs, so OnDisable releases this pause first;
        // an end action that opens the picker then takes its own pause.
        gameObject.SetActive(false);
        onInterludeEnd?.Invoke();
    }

    private void ContinueMainGame()
    {
        evolutionPicker.SetActive(true);
    }

    /// <summary>
    /// Controls are also enabled in Awake; enabling them here covers later interludes shown after
    /// the object was disabled.
    /// </summary>
    private void OnEnable()
    {
        controls.Enable();
        StateManager.Instance.Pause();
    }

    private void OnDisable()
    {
        controls.Disable();
        StateManager.Instance.UnPause();
    }
}
