// Stand-in for the engine (Unity), which can't be had here: objects, game objects and the components
// that src/ uses, with the scene's bookkeeping. Nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal bool Destroyed;

        public string name { get; set; } = "";

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null) obj.DestroyNow();
        }

        internal virtual void DestroyNow() => Destroyed = true;

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.Destroyed;

        /// <summary>A destroyed object compares equal to null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b)
            => Alive(a) && Alive(b) ? ReferenceEquals(a, b) : !Alive(a) && !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => this == other as Object;
        public override int GetHashCode() => base.GetHashCode();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Scene.Add(this);
        }

        /// <summary>Active when it and every parent above it are.</summary>
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            Components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var c in Components)
                if (c is T found) return found;
            return null;
        }

        /// <summary>A plane is 10 by 10 units in X and Z, with a mesh, a renderer and a collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Every primitive type gets the same four-corner plane here, named after the type,
            // with no UVs and a plain Collider. In Unity each type has its own mesh, and its plane
            // is a 10 by 10 grid of quads with UVs and a MeshCollider.
            var go = new GameObject(type.ToString());
            var mesh = new Mesh { name = type.ToString() };
            mesh.vertices = new[] { new Vector3(-5f, 0f, -5f), new Vector3(5f, 0f, -5f), new Vector3(-5f, 0f, 5f), new Vector3(5f, 0f, 5f) };
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        /// <summary>The first active game object of that name, or null.</summary>
        public static GameObject Find(string name)
        {
            // Names are compared whole here. Unity's GameObject.Find also reads a name containing
            // '/' as a path through the hierarchy.
            foreach (var go in Scene)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            Scene.Remove(this);
            foreach (var c in Components.ToArray()) c.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal override void DestroyNow()
        {
            base.DestroyNow();
            gameObject.Components.Remove(this);
        }
    }

    /// <summary>
    /// The pose is kept as set: every parent in src/ stays at the origin, so it is also the world
    /// pose. Children go with their parent when it is destroyed or deactivated.
    /// </summary>
    public sealed class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public Transform parent { get; private set; }
        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored, and the pose is kept as set either way. In Unity,
            // true changes the local pose so that the world pose stays the same.
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            foreach (var child in _children.ToArray()) child.gameObject.DestroyNow();
            parent?._children.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// The screen is fixed at 1280 by 720 in this stub, so aspect and ScreenPointToRay always
        /// work from that size. Unity takes the size from the actual display or window.
        /// </summary>
        internal const int ScreenWidth = 1280, ScreenHeight = 720;

        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public CameraClearFlags clearFlags;
        public bool allowMSAA;

        public float aspect => ScreenWidth / (float)ScreenHeight;

        /// <summary>The first enabled camera on an active game object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.Scene)
                {
                    var cam = go.tag == "MainCamera" && go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        internal float TanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>The ray from the near plane through a screen pixel (origin bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = TanHalfFov;
            var local = new Vector3((pos.x / ScreenWidth * 2f - 1f) * t * aspect, (pos.y / ScreenHeight * 2f - 1f) * t, 1f);
            var dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }

    public static class GeometryUtility
    {
        /// <summary>Left, right, bottom, top, near and far, each with its normal pointing inward.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera cam)
        {
            float tv = cam.TanHalfFov, th = tv * cam.aspect;
            var rot = cam.transform.rotation;
            var pos = cam.transform.position;
            var fwd = rot * Vector3.forward;
            return new[]
            {
                new Plane(rot * new Vector3(1f, 0f, th), pos),
                new Plane(rot * new Vector3(-1f, 0f, th), pos),
                new Plane(rot * new Vector3(0f, 1f, tv), pos),
                new Plane(rot * new Vector3(0f, -1f, tv), pos),
                new Plane(fwd, pos + fwd * cam.nearClipPlane),
                new Plane(-fwd, pos + fwd * cam.farClipPlane),
            };
        }

        /// <summary>False when the box lies wholly behind any one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            var e = bounds.extents;
            foreach (var p in planes)
            {
                float reach = Math.Abs(p.normal.x) * e.x + Math.Abs(p.normal.y) * e.y + Math.Abs(p.normal.z) * e.z;
                if (p.GetDistanceToPoint(bounds.center) + reach < 0f) return false;
            }
            return true;
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float intensity, shadowStrength;
        public LightShadows shadows;
    }

    public sealed class AudioListener : Behaviour
    {
    }

    public sealed class Collider : Component
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public float startWidth, endWidth;
        public Color startColor, endColor;
        public bool useWorldSpace, loop;
        public LineAlignment alignment;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < _positions.Length; i++) _positions[i] = positions[i];
        }
    }
}
