using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The game keeps static singletons, as Unity scripts do: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as the start does: the example's scenes and typed commands.
/// </summary>
public static class Game
{
    /// <summary>A fresh start with a fixed seed; a saved win is kept only when asked for.</summary>
    public static void Start(bool savedWin = false, params string[] options)
    {
        File.Delete("PlayerPrefs.txt");
        if (savedWin) File.WriteAllText("PlayerPrefs.txt", "WonGame=1");
        Random.InitState(7);
        Program.Start(options);
    }

    /// <summary>Runs the commands, then returns what "look" prints.</summary>
    public static string Run(params string[] commands)
    {
        foreach (string command in commands) Program.Execute(command);
        return Program.Look();
    }

    /// <summary>From the title through the intro to a chosen first morph.</summary>
    public static Beast Play(string morph = "Hare")
    {
        Run("key enter");
        for (int line = 0; line < 15; line++) Run("key enter", "wait 0.2");
        Run("click " + morph, "wait 1.6");
        return Player;
    }

    public static Beast Player => Object.FindObjectsOfType<Beast>().FirstOrDefault(beast => beast.GetComponent<PlayerController>());

    public static Beast Enemy(string name) => Object.FindObjectsOfType<Beast>().First(beast => beast.name == name);

    public static string Line(string look, string path) =>
        look.Split('\n').FirstOrDefault(line => line.StartsWith(path))?.Substring(path.Length).Trim(':', ' ', '\r');
}
