using System;
using System.Globalization;
using System.Linq;
using System.Text;
using IngameDebugConsole;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The start: does the engine's part for the game's scripts. It builds the scenes, runs frames of
/// 0.02 s and takes one typed command a line from standard input (see README).
/// </summary>
public static class Program
{
    public const float FrameTime = 0.02f;
    private static bool quit;

    public static void Main(string[] args)
    {
        Application.quitting += () => quit = true;
        Start(args);
        for (string line; !quit && (line = Console.ReadLine()) != null;)
        {
            try { Execute(line); }
            catch (Exception e) { Console.Error.WriteLine(line + ": " + e.Message); }
        }
    }

    /// <summary>Starts the game afresh with the options, then runs the title's first frame.</summary>
    public static void Start(params string[] args)
    {
        PlayerLoop.Reset();
        quit = false;
        int platform = Array.IndexOf(args, "--platform");
        if (platform >= 0) Application.platform = Enum.Parse<RuntimePlatform>(args[platform + 1]);
        if (args.Contains("--gamepad")) InputSystem.AddDevice<Gamepad>();
        Scenes.Register();
        SceneManager.LoadScene("Title");
        PlayerLoop.RunFrame(FrameTime);
    }

    public static void Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string rest = string.Join(' ', words.Skip(1));
        switch (words[0])
        {
            case "wait":
                for (int frames = (int) Math.Round(Number(rest) / FrameTime); frames > 0 && !quit; frames--)
                    PlayerLoop.RunFrame(FrameTime);
                return;
            case "key":
                InputSystem.Press("<Keyboard>/" + rest);
                break;
            case "move":
                Move(new Vector2(Number(words[1]), Number(words[2])));
                return;
            case "click":
                Click(rest);
                break;
            case "slide":
                Object.FindObjectsOfType<Slider>().First(slider => slider.name == words[1]).value = Number(words[2]);
                break;
            case "look":
                Console.Write(Look());
                return;
            default:
                DebugLogConsole.ExecuteCommand(line);
                break;
        }
        PlayerLoop.RunFrame(FrameTime);
    }

    /// <summary>Each active Text as "path: text", then each active Rigidbody2D as "path (x, y)".</summary>
    public static string Look()
    {
        var look = new StringBuilder();
        foreach (var text in Object.FindObjectsOfType<Text>()) look.AppendLine(Path(text.transform) + ": " + text.text);
        foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
            look.AppendLine(Path(body.transform) + " " + (Vector2) body.transform.position);
        return look.ToString();
    }

    private static string Path(Transform transform) =>
        transform.parent is null ? transform.name : Path(transform.parent) + "/" + transform.name;

    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    // The keyboard's WASD keys, or the left stick when a gamepad is connected.
    private static void Move(Vector2 direction)
    {
        if (Gamepad.current != null)
        {
            InputSystem.Hold("<Gamepad>/leftStick", direction);
            return;
        }
        InputSystem.Hold("<Keyboard>/d", direction.x > 0);
        InputSystem.Hold("<Keyboard>/a", direction.x < 0);
        InputSystem.Hold("<Keyboard>/w", direction.y > 0);
        InputSystem.Hold("<Keyboard>/s", direction.y < 0);
    }

    // The first active Button, Toggle or EventTrigger named so, or holding a Text that reads so.
    private static void Click(string text)
    {
        var target = Object.FindObjectsOfType<MonoBehaviour>().OfType<IPointerClickHandler>().FirstOrDefault(handler =>
            ((Component) handler).name == text ||
            ((Component) handler).GetComponentsInChildren<Text>().Any(label => label.text == text));
        if (target == null) Console.Error.WriteLine("Nothing to click reads " + text);
        else target.OnPointerClick(new BaseEventData());
    }
}
