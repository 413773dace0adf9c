// Stand-in for the Unity player itself: its frame loop with the lifecycle messages, Time, scene
// loading (SceneManager) and the SynchronizationContext Unity runs continuations on. There is no
// engine here: one RunFrame call is one frame, and the clock moves only when frames run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using IngameDebugConsole;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Object> destroyQueue = new();
        internal static bool building;
        private static readonly List<(double due, bool realtime, Action resume)> waits = new();
        private static readonly LoopContext context = new();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        /// <summary>Forgets every object, wait and setting, as a fresh start of the player does.</summary>
        public static void Reset()
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            destroyQueue.Clear();
            waits.Clear();
            context.queue.Clear();
            Time.timeScale = 1;
            Time.time = Time.unscaledTime = 0;
            Application.platform = RuntimePlatform.LinuxPlayer;
            PlayerPrefs.Load();
            InputSystem.InputSystem.Reset();
            DebugLogConsole.Reset();
        }

        /// <summary>
        /// One frame: pending scene load, Start, FixedUpdate and the physics step (not while time is
        /// stopped), Update, due waits, then the frame's destroys. What starts during a frame runs from
        /// the next.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            SceneManagement.SceneManager.LoadPending();
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += seconds;
            foreach (var c in Live()) if (!c.started && c.live) { c.started = true; Call(c, "Start"); }
            if (Time.timeScale > 0)
            {
                foreach (var c in Live()) if (c.live && c.started) Call(c, "FixedUpdate");
                Physics2D.Step(Time.deltaTime);
            }
            foreach (var c in Live()) if (c.live && c.started) Call(c, "Update");
            for (int i; (i = waits.FindIndex(Due)) >= 0 || context.queue.Count > 0;)
            {
                context.Drain();
                if (i < 0) continue;
                var resume = waits[i].resume;
                waits.RemoveAt(i);
                Guard(resume);
            }
            foreach (var o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
        }

        private static bool Due((double due, bool realtime, Action resume) wait) =>
            wait.due <= (wait.realtime ? Time.unscaledTime : Time.time);

        internal static void Schedule(float seconds, bool realtime, Action resume) =>
            waits.Add(((realtime ? Time.unscaledTime : Time.time) + seconds, realtime, resume));

        internal static IEnumerable<GameObject> Active() => objects.Where(go => go.activeInHierarchy).ToList();

        internal static List<T> Live<T>() => Active().SelectMany(go => go.components.OfType<T>()).ToList();

        private static List<Component> Live() => Live<Component>();

        internal static void Build(Action build)
        {
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (var go in objects.ToList()) Refresh(go, false);
        }

        /// <summary>Awake on first activation, then OnEnable; OnDisable when the object goes inactive.</summary>
        internal static void Refresh(GameObject go, bool children = true)
        {
            if (building || go.destroyed) return;
            foreach (var c in go.components.ToList())
            {
                if (go.activeInHierarchy && !c.awoken) { c.awoken = true; Call(c, "Awake"); }
                if (go.activeInHierarchy && !c.live) { c.live = true; Call(c, "OnEnable"); }
                else if (!go.activeInHierarchy && c.live) { c.live = false; Call(c, "OnDisable"); }
            }
            if (children) foreach (var child in go.transform.children.ToList()) Refresh(child.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                go.transform.parent?.children.Remove(go.transform);
                foreach (var c in go.components.ToList()) DestroyNow(c);
                objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c.live) { c.live = false; Call(c, "OnDisable"); }
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        /// <summary>Sends a message to the active scripts of an object, found by name as Unity does.</summary>
        internal static void Send(GameObject go, string message, object argument)
        {
            foreach (var c in go.components.ToList()) if (c.live) Call(c, message, argument);
        }

        private static void Call(Component c, string message, object argument = null)
        {
            if (c is not MonoBehaviour) return;
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = c.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                messages[key] = method;
            }
            if (method != null)
                Guard(() => method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { argument }));
        }

        /// <summary>An exception thrown by a script is logged and the frame goes on, as in Unity.</summary>
        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError(e is TargetInvocationException { InnerException: { } inner } ? inner : e); }
        }

        private sealed class LoopContext : SynchronizationContext
        {
            internal readonly Queue<(SendOrPostCallback, object)> queue = new();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue) queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);

            internal void Drain()
            {
                while (queue.Count > 0)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (queue) item = queue.Dequeue();
                    Guard(() => item.d(item.state));
                }
            }
        }
    }

    public static class Time
    {
        internal static double time, unscaledTime;

        /// <summary>The frame's length, scaled by timeScale.</summary>
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new();
        private static string pending;

        /// <summary>The stand-in's own: registers the code that builds a scene, as no editor exists here.</summary>
        public static void AddScene(string sceneName, Action build) => builders[sceneName] = build;

        /// <summary>At the next frame, destroys all but DontDestroyOnLoad objects and builds the scene.</summary>
        public static void LoadScene(string sceneName) => pending = sceneName;

        internal static void LoadPending()
        {
            if (pending == null) return;
            var build = builders[pending];
            pending = null;
            foreach (var go in PlayerLoop.objects.ToList()) if (!go.transform.root.gameObject.keep) PlayerLoop.DestroyNow(go);
            PlayerLoop.Build(build);
        }
    }
}
