// Stand-in for the engine (Unity), which can't be had here: input, time, logging, drawing, the HUD,
// the scene's render settings and the frame. Draws and HUD texts are recorded for the frame, not
// shown; the host (the player, a test) sets the input between frames and runs them.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum KeyCode { A, D, E, Q, R, S, W, Escape, LeftControl, Mouse0, Mouse1, Mouse2 }
    public enum PrimitiveType { Plane }
    public enum LightType { Directional }
    public enum LightShadows { Soft }
    public enum FogMode { Exponential }
    public enum CameraClearFlags { Skybox }
    public enum LineAlignment { View }
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Clamp }
    public enum FilterMode { Bilinear, Trilinear }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Released = new HashSet<KeyCode>();
        private static float _mouseX, _mouseY, _scroll;

        /// <summary>The pointer in screen pixels, origin bottom left.</summary>
        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
        public static bool GetMouseButton(int button) => Held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => Released.Contains(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName) => axisName switch
        {
            "Mouse X" => _mouseX,
            "Mouse Y" => _mouseY,
            "Mouse ScrollWheel" => _scroll,
            _ => throw new ArgumentException("Input axis " + axisName + " is not set up"),
        };

        /// <summary>The host's part: holds a key or mouse button down, or lets it go.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && Held.Add(key)) Pressed.Add(key);
            if (!down && Held.Remove(key)) Released.Add(key);
        }

        /// <summary>The host's part: moves the pointer; the mouse axes take the move in pixels
        /// times 0.1, the axis sensitivity, for this frame.</summary>
        public static void MoveMouse(float x, float y)
        {
            _mouseX = (x - mousePosition.x) * 0.1f;
            _mouseY = (y - mousePosition.y) * 0.1f;
            mousePosition = new Vector3(x, y, 0f);
        }

        /// <summary>The host's part: scrolls the wheel for this frame.</summary>
        public static void Scroll(float delta) => _scroll = delta;

        internal static void EndFrame()
        {
            Pressed.Clear();
            Released.Clear();
            _mouseX = _mouseY = _scroll = 0f;
        }

        internal static void Reset()
        {
            Held.Clear();
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }

    public static class Time
    {
        /// <summary>The frames run at 60 a second.</summary>
        public static float unscaledDeltaTime => 1f / 60f;
    }

    public static class Application
    {
        public static int targetFrameRate;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public struct RenderParams
    {
        public Material material;
        public Bounds worldBounds;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public Camera camera;

        public RenderParams(Material mat) : this() => material = mat;
    }

    /// <summary>One RenderMeshInstanced call: the mesh, how many instances, and the camera it was
    /// restricted to (null for all).</summary>
    public sealed record DrawRecord(Mesh Mesh, int Instances, Camera Camera);

    public static class Graphics
    {
        /// <summary>The draws asked for this frame; nothing is drawn.</summary>
        public static readonly List<DrawRecord> Drawn = new List<DrawRecord>();

        public static void RenderMeshInstanced(RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4[] instanceData)
            => Drawn.Add(new DrawRecord(mesh, instanceData.Length, rparams.camera));
    }

    public sealed class GUIStyle
    {
        public int fontSize;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other) => fontSize = other.fontSize;
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>The texts that this frame's OnGUI calls put on screen, in order.</summary>
        public static readonly List<string> Texts = new List<string>();

        public static void Label(Rect position, string text, GUIStyle style) => Texts.Add(text);
        public static void Box(Rect position, string text) => Texts.Add(text);
    }

    public sealed class Event
    {
        /// <summary>The pointer in GUI coordinates: origin top left, y down.</summary>
        public Vector2 mousePosition;

        public static Event current
            => new Event { mousePosition = new Vector2(Input.mousePosition.x, Camera.ScreenHeight - Input.mousePosition.y) };
    }

    public static class RenderSettings
    {
        public static Light sun;
        public static Material skybox;
        public static AmbientMode ambientMode;
        public static Color ambientSkyColor, ambientEquatorColor, ambientGroundColor, fogColor;
        public static bool fog;
        public static FogMode fogMode;
        public static float fogDensity;
    }

    /// <summary>
    /// The engine's frame, which the host runs: Start on the behaviours not yet started (and on
    /// those that their Start creates), Update on the active ones, OnGUI, then the deferred
    /// destroys and the end of the frame for Input. The behaviours' methods are found by name.
    /// </summary>
    public static class EngineLoop
    {
        public static void RunFrame()
        {
            Graphics.Drawn.Clear();
            List<MonoBehaviour> starting;
            while ((starting = Live().FindAll(b => !b.Started)).Count > 0)
                foreach (var b in starting)
                {
                    b.Started = true;
                    Call(b, "Start");
                }
            foreach (var b in Live()) Call(b, "Update");
            GUI.Texts.Clear();
            foreach (var b in Live()) Call(b, "OnGUI");
            foreach (var o in Object.PendingDestroy.ToArray()) Object.DestroyImmediate(o);
            Object.PendingDestroy.Clear();
            Input.EndFrame();
        }

        /// <summary>Empties the scene, the input and the records, for a host that starts over.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.Scene.ToArray()) Object.DestroyImmediate(go);
            Object.PendingDestroy.Clear();
            Input.Reset();
            Graphics.Drawn.Clear();
            GUI.Texts.Clear();
        }

        private static List<MonoBehaviour> Live()
        {
            var live = new List<MonoBehaviour>();
            foreach (var go in GameObject.Scene.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.Components)
                        if (c is MonoBehaviour b && b.enabled) live.Add(b);
            return live;
        }

        private static void Call(MonoBehaviour b, string method)
        {
            // A behaviour that an earlier call this frame destroyed at once is skipped.
            if (b == null) return;
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
