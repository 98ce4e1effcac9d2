/*
 * Part of the stand-in for the Unity engine: the scene (every live GameObject and behaviour), the
 * frame loop with its callbacks in execution order, deferred destruction, and the static services
 * Time, Debug, Application and Screen. A frame lasts 1/60 s of the player's own clock.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pending = new List<Object>();
        internal static bool quitRequested;
        internal static int exitCode;
        /// <summary>Called after a scene is cleared, so the parts of the stand-in drop their state.</summary>
        internal static event Action Cleared;

        /// <summary>Inserts after every behaviour of the same or a lower execution order.</summary>
        internal static void Register(MonoBehaviour behaviour)
        {
            behaviour.Bind();
            var index = behaviours.Count;
            while (index > 0 && behaviours[index - 1].order > behaviour.order) index--;
            behaviours.Insert(index, behaviour);
        }

        internal static IEnumerable<T> Live<T>() where T : Object
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T found) yield return found;
                foreach (var c in go.components) if (c is T item && !c.destroyed) yield return item;
            }
        }

        internal static void Invoke(Action callback)
        {
            try { callback(); }
            catch (Exception error) { Debug.LogException(error); }
        }

        internal static void QueueDestroy(Object target) { if (!pending.Contains(target)) pending.Add(target); }

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed) return;
            if (target is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.transform.SetParent(null, false);
                go.transform.destroyed = true;
                go.destroyed = true;
                objects.Remove(go);
                return;
            }
            if (target is Transform) { DestroyNow(((Transform)target).gameObject); return; }
            if (target is MonoBehaviour behaviour)
            {
                if (behaviour.awoken && behaviour.onDestroy != null) Invoke(behaviour.onDestroy);
                behaviours.Remove(behaviour);
            }
            target.destroyed = true;
            if (target is Component component) component.gameObject.components.Remove(component);
            target.OnDestroyed();
        }

        static void Each(Func<MonoBehaviour, Action> callback)
        {
            foreach (var b in behaviours.ToArray())
            {
                var action = callback(b);
                if (action != null && b.Runs) Invoke(action);
            }
        }

        /// <summary>One frame: Update, coroutines, LateUpdate, OnGUI, then the destruction queue.</summary>
        internal static void Frame()
        {
            Time.Advance();
            Each(b => b.update);
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (!c.Waiting) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            Animation.Advance(Time.deltaTime);
            ParticleSystem.Simulate(Time.deltaTime);
            Each(b => b.lateUpdate);
            GUI.BeginFrame();
            foreach (var b in behaviours.ToArray())
            {
                if (b.onGUI == null || !b.Runs) continue;
                GUI.BeginBehaviour();
                Invoke(b.onGUI);
            }
            GUI.EndFrame();
            Flush();
            Input.EndFrame();
        }

        internal static void Flush()
        {
            while (pending.Count > 0)
            {
                var batch = pending.ToArray();
                pending.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void Focus(bool focus)
        {
            foreach (var b in behaviours.ToArray()) if (b.onApplicationFocus != null && b.Runs) Invoke(() => b.onApplicationFocus(focus));
        }

        internal static void ApplicationQuit() { Each(b => b.onApplicationQuit); }

        /// <summary>Destroys the whole scene and resets the clock, so a new game can start in the same process.</summary>
        internal static void Clear()
        {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pending.Clear();
            quitRequested = false;
            exitCode = 0;
            Time.Reset();
            Cleared?.Invoke();
        }
    }

    public static class Time
    {
        internal const float Frame = 1f / 60f;
        public static float timeScale = 1f;
        public static float maximumDeltaTime = 1f / 3f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }

        internal static void Advance()
        {
            unscaledDeltaTime = Frame;
            // Unity measures each frame's real length; here each frame is 1/60 s, so timeScale 30
            // gives 0.5, which is cut to the default cap of 1/3.
            deltaTime = Mathf.Min(Frame * timeScale, maximumDeltaTime);
            time += deltaTime;
            unscaledTime += Frame;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            maximumDeltaTime = 1f / 3f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
        }
    }

    public static class Debug
    {
        /// <summary>Where the log goes; the player points it at its output.</summary>
        internal static Action<string> sink = Console.Error.WriteLine;

        public static void Log(object message) { sink(message?.ToString() ?? "Null"); }
        public static void LogWarning(object message) { sink("Warning: " + message); }
        public static void LogException(Exception exception) { sink(exception.GetType().FullName + ": " + exception.Message + Environment.NewLine + exception.StackTrace); }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        /// <summary>The Assets folder of the project, found from the current directory upward.</summary>
        public static string dataPath
        {
            get
            {
                // Unity gives Assets in the editor and the data folder in a built player; here it
                // is the nearest Assets folder at or above the current directory, else one under
                // it that may not exist.
                for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
                {
                    var assets = Path.Combine(dir.FullName, "Assets");
                    if (Directory.Exists(assets)) return assets;
                }
                return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
            }
        }

        public static string persistentDataPath
        {
            get
            {
                var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                // Unity on Linux adds the company and product names as two folders under unity3d;
                // this stub uses one fixed folder and creates it on each read.
                var path = Path.Combine(config, "unity3d", "Podkova");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() { Quit(0); }
        public static void Quit(int exitCode)
        {
            // Unity ends the player; this stub only records the first call's exit code.
            if (Engine.quitRequested) return;
            Engine.quitRequested = true;
            Engine.exitCode = exitCode;
        }

        /// <summary>
        /// Unity opens the address in the system browser; this stub only prints it to standard
        /// output.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1600×900, unlike Unity, where these follow the window's real size.
        /// </summary>
        public static int width { get { return 1600; } }
        public static int height { get { return 900; } }
    }
}
