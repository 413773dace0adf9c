/*
 * Runs the start menu: the Start input action or a tap loads the Game scene, and the instruction
 * text is adapted to the device. Players who have won before also see a hard-mode selector, and
 * their choice is stored on StateManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StartMenuController : MonoBehaviour
{
    [SerializeField] private Text instructions;
    [SerializeField] private EventTrigger tap;
    [SerializeField] private GameObject hardModeSelector;

    private PlayerControls controls;

    private void Awake()
    {
        controls = new PlayerControls();
        controls.Gameplay.Start.performed += ctx => Continue();
        controls.Enable();

        SetInstructions();
    }

    private void Start()
    {
        // This is checked in Start rather than Awake so that StateManager's Awake, which sets
        // Instance and reads HasWon from saved data, has already run.
        if (StateManager.Instance.HasWon)
        {
            hardModeSelector.SetActive(true);
        }
    }

    public void SetHardMode(bool hardMode)
    {
        StateManager.Instance.HardMode = hardMode;
    }
    
    private void EnableTap()
    {
        EventTrigger.Entry pointerClick = new EventTrigger.Entry();
        pointerClick.eventID = EventTriggerType.PointerClick;
        pointerClick.callback = new EventTrigger.TriggerEvent();
        pointerClick.callback.AddListener(ctx => Continue());

        tap.triggers.Add(pointerClick);
    }

    private void SetInstructions()
    {
        //if android or ios, enable tap to continue
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.Android)
        {
            instructions.text = "Tap to continue.";
            EnableTap();
            return;
        }

        if (Gamepad.current != null)
        {
            // With a gamepad, the key names in the authored text are swapped for pad buttons; with
            // neither a mobile platform nor a gamepad, the text stays as authored.
            instructions.text = instructions.text.Replace("ENTER", "START");
            instructions.text = instructions.text.Replace("ESCAPE", "SELECT");
        }
    }

    public void Continue()
    {
        SceneManager.LoadScene("Game");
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
