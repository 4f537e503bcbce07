// The host's part for the engine's stand-in (stubs/UnityEngine), doing what the engine and a scene do
// for the region view and no more: it puts Bootstrap on a GameObject, runs the frames, 60 to a second
// of game time, and carries keyboard and mouse input from standard input, one command a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace CitySim.Player
{
    public static class Program
    {
        private const string Usage = "commands: press KEY, down KEY, up KEY, mouse X Y, wheel D, wait N, look, quit";
        private static List<string> _hud = new List<string>();

        public static void Main()
        {
            // The command line is left as it is, for Bootstrap's ParseArgs (-seed N).
            new GameObject("Bootstrap").AddComponent<Bootstrap>();
            Frame();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                if (!Run(words)) Console.WriteLine($"Not understood: {line.Trim()}; {Usage}");
            }
        }

        private static bool Run(string[] words)
        {
            string arg = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "press":
                case "down":
                case "up":
                    if (!Enum.TryParse(arg, true, out KeyCode key) || !Enum.IsDefined(key))
                    {
                        Console.WriteLine($"No key {arg}; keys are {string.Join(", ", Enum.GetNames(typeof(KeyCode)))}");
                        return true;
                    }
                    Input.SetKey(key, words[0] != "up");
                    Frame();
                    if (words[0] != "press") return true;
                    Input.SetKey(key, false);
                    Frame();
                    return true;
                case "mouse":
                    if (words.Length < 3 || !float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                        || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)) return false;
                    Input.MoveMouse(x, y);
                    Frame();
                    return true;
                case "wheel":
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float d)) return false;
                    Input.Scroll(d);
                    Frame();
                    return true;
                case "wait":
                    if (!int.TryParse(arg, out int n)) return false;
                    for (int i = 0; i < Math.Max(1, n); i++) Frame();
                    return true;
                case "look":
                    Frame();
                    Look();
                    return true;
            }
            return false;
        }

        /// <summary>Runs a frame, then prints each HUD text that the last frame did not show.</summary>
        private static void Frame()
        {
            EngineLoop.RunFrame();
            foreach (var text in GUI.Texts)
                if (!_hud.Contains(text)) Console.WriteLine(text);
            _hud = new List<string>(GUI.Texts);
        }

        private static void Look()
        {
            var t = Camera.main.transform;
            Console.WriteLine($"Camera at {t.position}, rotation {t.rotation.eulerAngles}");
            if (Graphics.Drawn.Count == 0) Console.WriteLine("  nothing drawn");
            foreach (var g in Graphics.Drawn.GroupBy(r => r.Mesh.name))
                Console.WriteLine($"  {g.Key}: {g.Count()} draw calls, {g.Sum(r => r.Instances)} instances");
        }
    }
}
