// Stand-in for Unity's Input System package (UnityEngine.InputSystem): input actions bound to control
// paths such as "<Keyboard>/enter", and the gamepad device. No device exists here: InputSystem.Press
// and Hold (the stand-in's own) act on a control path, and AddDevice<Gamepad> connects a gamepad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new();
        internal static readonly Dictionary<string, Vector2> held = new();
        internal readonly List<string> bindings = new();
        private readonly List<(string path, Vector2 direction)> parts = new();

        public event Action<CallbackContext> performed;

        public InputAction(string name = null, string binding = null)
        {
            if (binding != null) bindings.Add(binding);
        }

        public void AddBinding(string path) => bindings.Add(path);

        /// <summary>Only "2DVector" composites are known: Up, Down, Left and Right parts.</summary>
        public CompositeSyntax AddCompositeBinding(string composite) => new(this);

        public void Enable()
        {
            if (!enabledActions.Contains(this)) enabledActions.Add(this);
        }

        public void Disable() => enabledActions.Remove(this);

        /// <summary>A held 2D control, or the normalized sum of the held composite parts.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            var value = Vector2.zero;
            if (!enabledActions.Contains(this)) return (TValue)(object)value;
            foreach (var path in bindings) if (held.TryGetValue(path, out var v)) value = v;
            var sum = parts.Where(p => held.ContainsKey(p.path)).Aggregate(Vector2.zero, (s, p) => s + p.direction);
            return (TValue)(object)(sum == Vector2.zero ? value : sum.normalized);
        }

        internal void Perform() => performed?.Invoke(new CallbackContext());

        public struct CallbackContext { }

        public struct CompositeSyntax
        {
            private readonly InputAction action;

            internal CompositeSyntax(InputAction action) => this.action = action;

            public CompositeSyntax With(string name, string binding)
            {
                var direction = name switch
                {
                    "Up" => new Vector2(0, 1), "Down" => new Vector2(0, -1), "Left" => new Vector2(-1, 0), _ => new Vector2(1, 0),
                };
                action.parts.Add((binding, direction));
                return this;
            }
        }
    }

    public class Gamepad
    {
        /// <summary>Null unless a gamepad is connected.</summary>
        public static Gamepad current { get; internal set; }
    }

    public static class InputSystem
    {
        public static T AddDevice<T>() where T : Gamepad, new() => (T)(Gamepad.current = new T());

        /// <summary>Presses a control: enabled actions bound to it are performed.</summary>
        public static void Press(string path)
        {
            foreach (var action in InputAction.enabledActions.ToList())
                if (action.bindings.Contains(path)) action.Perform();
        }

        /// <summary>Holds a stick at a value until it is held at another.</summary>
        public static void Hold(string path, Vector2 value)
        {
            if (value == Vector2.zero) InputAction.held.Remove(path);
            else InputAction.held[path] = value;
        }

        /// <summary>Holds a key down or lets it go.</summary>
        public static void Hold(string path, bool down) => Hold(path, down ? new Vector2(1, 1) : Vector2.zero);

        internal static void Reset()
        {
            InputAction.enabledActions.Clear();
            InputAction.held.Clear();
            Gamepad.current = null;
        }
    }
}
