// Stand-in for the in-game debug console asset (IngameDebugConsole): commands typed by name call a
// method, public or not, on the instance they were registered with.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace IngameDebugConsole
{
    public static class DebugLogConsole
    {
        private static readonly SortedDictionary<string, (string description, string methodName, object instance)> commands = new();

        public static void AddCommandInstance(string command, string description, string methodName, object instance) =>
            commands[command] = (description, methodName, instance);

        /// <summary>Runs a command; an unknown one logs the known commands with their descriptions.</summary>
        public static void ExecuteCommand(string command)
        {
            if (!commands.TryGetValue(command.Trim(), out var c))
            {
                Debug.Log("Unknown command: " + command + "\n" +
                          string.Join("\n", commands.Select(p => "  " + p.Key + ": " + p.Value.description)));
                return;
            }
            var method = c.instance.GetType().GetMethod(c.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            PlayerLoop.Guard(() => method.Invoke(c.instance, null));
        }

        internal static void Reset() => commands.Clear();
    }
}
