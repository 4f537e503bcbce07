using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in's scene, input and records are static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CitySim.Tests
{
    /// <summary>Runs the region view as the player does: Bootstrap on a GameObject, frame by frame.</summary>
    internal static class View
    {
        public static Bootstrap Start()
        {
            EngineLoop.Reset();
            var bootstrap = new GameObject("Bootstrap").AddComponent<Bootstrap>();
            EngineLoop.RunFrame();
            return bootstrap;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.RunFrame();
        }

        /// <summary>Holds the key down for one frame and lets it go the next.</summary>
        public static void Press(KeyCode key)
        {
            Hold(key, 1);
            Input.SetKey(key, false);
            EngineLoop.RunFrame();
        }

        public static void Hold(KeyCode key, int frames)
        {
            Input.SetKey(key, true);
            Frames(frames);
        }

        public static void Point(float x, float y)
        {
            Input.MoveMouse(x, y);
            EngineLoop.RunFrame();
        }

        public static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

        public static string Status => GUI.Texts[2];

        public static int Instances(string lod) => Graphics.Drawn.Where(d => d.Mesh.name.EndsWith(lod)).Sum(d => d.Instances);

        public static void Near(Vector3 expected, Vector3 actual, float within = 0.01f)
            => Assert.True(Vector3.Distance(expected, actual) <= within, $"expected {expected}, was {actual}");
    }
}
