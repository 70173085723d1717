// Stand-in for the Unity engine, with a frame loop and a sphere cast against planes.
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave }

    public class Object
    {
        public HideFlags hideFlags;

        // There is one scene here and it is never unloaded.
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Only null is false here; Unity's operator also treats a destroyed object as false.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public readonly Transform transform;

        /// <summary>
        /// The name is dropped here, unlike Unity, which keeps it as the object's name.
        /// </summary>
        public GameObject(string name) => transform = AddComponent<Transform>();

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour b) MonoBehaviour.live.Add(b);
            // Only Awake runs here; Unity also calls OnEnable, and Start before the first Update.
            MonoBehaviour.Call(c, "Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.components.OfType<T>().FirstOrDefault();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> live = new();

        // Every Update in DefaultExecutionOrder order, lowest first, then every LateUpdate.
        public static void RunFrame()
        {
            var ordered = live.OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList();
            foreach (var method in new[] { "Update", "LateUpdate" })
                foreach (var b in ordered) Call(b, method);
        }

        internal static void Call(object o, string method) =>
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(o, null);
    }

    public class DefaultExecutionOrder : Attribute
    {
        public readonly int order;
        public DefaultExecutionOrder(int order) => this.order = order;
    }

    // Rotation is not modelled: a child's position is its parent's plus its own.
    public class Transform : Component
    {
        /// <summary>
        /// Setting parent keeps localPosition here, so the world position follows the new parent;
        /// Unity's parent setter keeps the world position.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;
        public Vector3 forward = new(0, 0, 1);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        // up x forward, for a level forward.
        public Vector3 right => new(forward.z, 0, -forward.x);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 up => new(0, 1, 0);
        public float magnitude => (float)Math.Sqrt(Dot(this, this));
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Starts at 0, no layers, unlike Unity, whose cameras start with every layer.
        /// </summary>
        public int cullingMask;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Rendering.ShadowCastingMode shadowCastingMode;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public enum QueryTriggerInteraction { Ignore }

    public struct RaycastHit
    {
        public float distance;
    }

    public static class Physics
    {
        // The walls that the host has placed: planes, hit from the side their normal points to.
        public static readonly List<(Vector3 point, Vector3 normal, int layer)> Walls = new();

        // The nearest wall in layerMask that the sphere touches within maxDistance.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            float nearest = float.PositiveInfinity;
            foreach (var (point, normal, layer) in Walls)
            {
                float gap = Vector3.Dot(origin - point, normal) - radius, closing = -Vector3.Dot(direction, normal);
                if ((layerMask & 1 << layer) != 0 && gap >= 0 && closing > 0) nearest = Math.Min(nearest, gap / closing);
            }
            hitInfo = new RaycastHit { distance = nearest };
            return nearest <= maxDistance;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { On, ShadowsOnly }
}
