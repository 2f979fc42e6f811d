// Plain stand-in for the Unity engine. PlayerLoop.Frame runs a frame: Awake and Start for new components, then Update.
using System.Reflection;

namespace UnityEngine
{
    public class SerializeFieldAttribute : Attribute
    {
    }

    /// <summary>
    /// The type is ignored here; in Unity, AddComponent on a class with this attribute also adds
    /// the required component.
    /// </summary>
    public class RequireComponentAttribute : Attribute
    {
        public RequireComponentAttribute(Type type)
        {
        }
    }

    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// OnDestroy runs at once and the objects stay in place; Unity destroys them after the
        /// current frame's updates.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var behaviours = obj is GameObject gameObject ? gameObject.transform.GetComponentsInChildren<MonoBehaviour>(true) : new[] { obj as MonoBehaviour };
            Array.ForEach(behaviours, PlayerLoop.Destroy);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Awake waits for the next PlayerLoop.Frame here; Unity runs Awake during AddComponent on
        /// an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);

            if (component is MonoBehaviour behaviour)
            {
                PlayerLoop.Add(behaviour);
            }

            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name => gameObject.name;

        public T GetComponent<T>() => gameObject._components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// includeInactive is ignored, and inactive objects are always returned; Unity skips them
        /// when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.SelfAndBelow().SelectMany(t => t.gameObject._components.OfType<T>()).ToArray();
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?._children.Remove(this);
                _parent = value;
                _parent?._children.Add(this);
            }
        }

        internal IEnumerable<Transform> SelfAndBelow() => _children.SelectMany(c => c.SelfAndBelow()).Prepend(this);
    }

    public class MonoBehaviour : Component
    {
    }

    public static class PlayerLoop
    {
        private static readonly List<MonoBehaviour> _added = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> _running = new List<MonoBehaviour>();

        internal static void Add(MonoBehaviour behaviour) => _added.Add(behaviour);

        internal static void Destroy(MonoBehaviour behaviour)
        {
            _added.Remove(behaviour);

            if (_running.Remove(behaviour))
            {
                Call(behaviour, "OnDestroy");
            }
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;

            var awoken = _added.ToList();
            _added.Clear();
            _running.AddRange(awoken);

            awoken.ForEach(b => Call(b, "Awake"));
            awoken.ForEach(b => Call(b, "Start"));
            // Update runs whatever activeSelf says; Unity skips behaviours on inactive objects.
            _running.ToList().ForEach(b => Call(b, "Update"));
        }

        private static void Call(MonoBehaviour behaviour, string method)
        {
            for (var type = behaviour.GetType(); type != null; type = type.BaseType)
            {
                var found = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);

                if (found != null)
                {
                    found.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => _bools[name] = value;

        public bool GetBool(string name) => _bools.GetValueOrDefault(name);
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) => _floats[name] = value;

        public float GetFloat(string name) => _floats.GetValueOrDefault(name);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color white => new Color(1, 1, 1, 1);
    }

    public class AnimationCurve
    {
        private float _timeStart, _valueStart, _timeEnd, _valueEnd;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { _timeStart = timeStart, _valueStart = valueStart, _timeEnd = timeEnd, _valueEnd = valueEnd };
        }

        public float Evaluate(float time) => Mathf.Lerp(_valueStart, _valueEnd, (time - _timeStart) / (_timeEnd - _timeStart));
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color { get; set; }

        public Material material { get; set; } = new Material();
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text { get; set; }

        public UnityEngine.Color color { get; set; }
    }
}
