/*
 * Part of the stand-in for the Unity player: starts a game by calling its
 * [RuntimeInitializeOnLoadMethod] methods (as Unity does after loading a scene), runs the frame loop
 * and carries out the typed commands that the README lists (show, click, type, press, wait and the
 * rest). The Player exe and the tests drive the game through this class alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class StandInPlayer
    {
        /// <summary>Every line the game logged since the last Start.</summary>
        public static readonly StringBuilder Log = new StringBuilder();
        /// <summary>Where log lines are echoed as well (the exe sets it; null keeps them only in Log).</summary>
        public static TextWriter LogWriter;
        public static bool Running { get; private set; }
        public static int ExitCode { get { return Engine.exitCode; } }

        /// <summary>Clears any earlier scene, starts the game and runs its first frame.</summary>
        public static void Start()
        {
            Engine.Clear();
            Input.Reset();
            GUI.Reset();
            Log.Clear();
            Debug.sink = line => { Log.AppendLine(line); LogWriter?.WriteLine(line); };
            var methods = new List<MethodInfo>();
            foreach (var assembly in GameAssemblies())
                foreach (var type in assembly.GetTypes())
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) methods.Add(method);
            Running = true;
            foreach (var method in methods) Engine.Invoke(() => method.Invoke(null, null));
            Frames(1);
        }

        /// <summary>The assemblies beside this one that are built against the engine.</summary>
        static IEnumerable<Assembly> GameAssemblies()
        {
            var engine = typeof(Object).Assembly.GetName().Name;
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                AssemblyName name;
                try { name = AssemblyName.GetAssemblyName(file); }
                catch (BadImageFormatException) { continue; }
                if (name.Name == engine || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name.StartsWith("xunit")) continue;
                var assembly = Assembly.Load(name);
                if (Array.Exists(assembly.GetReferencedAssemblies(), r => r.Name == engine)) yield return assembly;
            }
        }

        /// <summary>Runs frames until the count is reached or the game quits.</summary>
        public static void Frames(int count)
        {
            for (var i = 0; i < count && Running; i++)
            {
                Engine.Frame();
                if (Engine.quitRequested) End();
            }
        }

        static void End()
        {
            Engine.ApplicationQuit();
            Running = false;
        }

        /// <summary>Closes the window: the game gets OnApplicationQuit and the player stops with code 0.</summary>
        public static void Quit()
        {
            if (!Running) return;
            Application.Quit();
            End();
        }

        /// <summary>Runs frames until the game calls Application.Quit.</summary>
        public static void RunToQuit()
        {
            while (Running) Frames(1);
        }

        static int FramesFor(float seconds) { return Math.Max(1, (int)Math.Round(seconds * 60f)); }
        static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

        /// <summary>Carries out one command line and returns what it prints.</summary>
        public static string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "";
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (parts[0])
            {
                case "show":
                    return GUI.Describe();
                case "wait":
                    Frames(FramesFor(Number(rest)));
                    return "";
                case "quit":
                    Quit();
                    return "";
                case "click":
                    var control = GUI.Find(rest);
                    if (control == null) return "no control " + rest + Environment.NewLine;
                    if (control.kind == GUI.Kind.Button) { GUI.click = control; GUI.focus = null; }
                    else GUI.focus = control;
                    Frames(2);
                    return "";
                case "type":
                    GUI.typed = rest;
                    Frames(2);
                    return "";
                case "slide":
                    GUI.slid = Number(rest);
                    Frames(2);
                    return "";
                case "press":
                    var key = Key(rest);
                    Input.Press(key);
                    Frames(1);
                    Input.Release(key);
                    Frames(1);
                    return "";
                case "hold":
                    var keys = Array.ConvertAll(words[0].Split('+'), Key);
                    foreach (var k in keys) Input.Press(k);
                    Frames(FramesFor(Number(words[1])));
                    foreach (var k in keys) Input.Release(k);
                    Frames(1);
                    return "";
                case "mouse":
                    Input.MoveTo(new Vector2(Number(words[0]), Number(words[1])));
                    Frames(1);
                    return "";
                case "drag":
                    Drag(new Vector2(Number(words[0]), Number(words[1])), new Vector2(Number(words[2]), Number(words[3])), Number(words[4]), words.Length > 5 && words[5] == "right" ? 1 : 0);
                    return "";
                case "scroll":
                    Input.Scroll(Number(rest));
                    Frames(1);
                    return "";
                case "focus":
                    Engine.Focus(rest == "on");
                    Frames(1);
                    return "";
                default:
                    return "unknown command " + parts[0] + Environment.NewLine;
            }
        }

        static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

        /// <summary>
        /// Moves to the start, presses a mouse button there, moves evenly to the end over the time
        /// given, then releases.
        /// </summary>
        static void Drag(Vector2 from, Vector2 to, float seconds, int button)
        {
            Input.MoveTo(from);
            Frames(1);
            Input.Button(button, true);
            Frames(1);
            var steps = FramesFor(seconds);
            for (var i = 1; i <= steps && Running; i++)
            {
                Input.MoveTo(Vector2.Lerp(from, to, i / (float)steps));
                Frames(1);
            }
            Input.Button(button, false);
            Frames(1);
        }

        /// <summary>
        /// The exe's loop: with a --verify argument the game runs until it quits and its log is
        /// printed; otherwise each line of input is a command, and the end of input closes the window.
        /// </summary>
        public static int Main(string[] args, TextReader input, TextWriter output)
        {
            var verify = Array.Exists(args, a => a.StartsWith("--verify"));
            LogWriter = verify ? output : Console.Error;
            Start();
            if (verify)
            {
                RunToQuit();
                return ExitCode;
            }
            string line;
            while (Running && (line = input.ReadLine()) != null)
            {
                try { output.Write(Execute(line)); }
                catch (Exception error) when (error is FormatException || error is IndexOutOfRangeException || error is ArgumentException) { output.WriteLine("bad command: " + line); }
                output.Flush();
            }
            Quit();
            return ExitCode;
        }
    }
}
