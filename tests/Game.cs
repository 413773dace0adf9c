using Math = System.Math;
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

    /// <summary>Holds the move keys toward a creature, as a player would, until it is gone.</summary>
    public static void Chase(Beast target, float seconds)
    {
        for (float time = 0; time < seconds && target.gameObject.activeSelf && Player; time += 0.1f)
        {
            Vector3 way = target.transform.position - Player.transform.position;
            Run($"move {Toward(way.x, way)} {Toward(way.y, way)}", "wait 0.1");
        }
        Run("move 0 0");
    }

    private static int Toward(float part, Vector3 way) =>
        Math.Abs(part) * 2 < Math.Max(Math.Abs(way.x), Math.Abs(way.y)) ? 0 : Math.Sign(part);

    public static Beast Player => Object.FindObjectsOfType<Beast>().FirstOrDefault(beast => beast.GetComponent<PlayerController>());

    public static Beast Enemy(string name) => Object.FindObjectsOfType<Beast>().First(beast => beast.name == name);

    /// <summary>The names of the morphs the evolution picker offers.</summary>
    public static string[] Options(string look) =>
        look.Split('\n').Where(line => line.Contains("/Name: ")).Select(line => line.Split(": ")[1].Trim()).ToArray();

    public static string Line(string look, string path) =>
        look.Split('\n').FirstOrDefault(line => line.StartsWith(path))?.Substring(path.Length).Trim(':', ' ', '\r');
}
