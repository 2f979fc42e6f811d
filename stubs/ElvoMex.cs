// Small working replacement for the org.ElvoMex library, which can't be had here.
using System.Globalization;
using UnityEngine;

namespace org.ElvoMex.Core.Settings
{
    public static class Model
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static EventManager EventManager { get; } = new EventManager();

        public static string OnChanged(this string key) => key + ".OnChanged";

        public static T Get<T>(string key) => Get(key, default(T));

        public static T Get<T>(string key, T defaultValue)
        {
            if (!_values.TryGetValue(key, out var value))
            {
                return defaultValue;
            }

            return value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static int GetInt(string key) => Get<int>(key);

        public static long GetLong(string key) => Get<long>(key);

        public static bool GetBool(string key) => Get<bool>(key);

        public static string GetString(string key) => Get<string>(key);

        public static void Set(string key, object value)
        {
            if (_values.TryGetValue(key, out var old) && Equals(old, value))
            {
                return;
            }

            _values[key] = value;
            EventManager.Invoke(key.OnChanged(), value);
        }

        public static void Refresh(string key) => EventManager.Invoke(key.OnChanged(), Get<object>(key));
    }

    public class EventManager
    {
        private readonly Dictionary<string, List<Delegate>> _handlers = new Dictionary<string, List<Delegate>>();

        public void Bind(string name, Action handler) => Handlers(name).Add(handler);

        public void Bind<T>(string name, Action<T> handler) => Handlers(name).Add(handler);

        public void Bind<T1, T2>(string name, Action<T1, T2> handler) => Handlers(name).Add(handler);

        public void UnBind(string name, Action handler) => Handlers(name).Remove(handler);

        public void UnBind<T>(string name, Action<T> handler) => Handlers(name).Remove(handler);

        public void UnBind<T1, T2>(string name, Action<T1, T2> handler) => Handlers(name).Remove(handler);

        public void Invoke(string name, params object[] args)
        {
            foreach (var handler in Handlers(name).ToList())
            {
                handler.DynamicInvoke(args.Take(handler.Method.GetParameters().Length).ToArray());
            }
        }

        private List<Delegate> Handlers(string name)
        {
            if (!_handlers.TryGetValue(name, out var handlers))
            {
                _handlers[name] = handlers = new List<Delegate>();
            }

            return handlers;
        }
    }
}

namespace org.ElvoMex.Core.Path
{
    public class CPath
    {
        private readonly List<(float time, Action<float> tick)> _steps = new List<(float, Action<float>)>();
        private readonly bool _loop;
        private int _step;
        private float _elapsed;

        public CPath(bool loop)
        {
            _loop = loop;
        }

        public static CPath Create() => new CPath(false);

        public CPath Wait(float seconds) => Add(seconds, null);

        public CPath Action(Action action) => Add(0, _ => action());

        public CPath EasingLinear(float time, float from, float to, Action<float> setter) => Add(time, p => setter(p < 1 ? from + (to - from) * p : to));

        public void Update(float deltaTime)
        {
            while (_step < _steps.Count)
            {
                var (time, tick) = _steps[_step];
                _elapsed += deltaTime;

                if (_elapsed < time)
                {
                    tick?.Invoke(_elapsed / time);
                    return;
                }

                deltaTime = _elapsed - time;
                _elapsed = 0;
                _step = _loop && _step == _steps.Count - 1 ? 0 : _step + 1;
                tick?.Invoke(1);
            }
        }

        private CPath Add(float time, Action<float> tick)
        {
            _steps.Add((time, tick));
            return this;
        }
    }
}

namespace org.ElvoMex.Core
{
    public class MonoBehaviourPath : MonoBehaviour
    {
        public Path.CPath Path { get; set; }

        private void Update() => Path?.Update(Time.deltaTime);
    }
}

namespace org.ElvoMex.Core.Translation
{
    public static class Text
    {
        private static readonly Dictionary<string, string> _table = new StreamReader(typeof(Text).Assembly.GetManifestResourceStream("translation.txt"))
            .ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);

        public static string Get(string key, params TextFormatValue[] values) => string.Format(_table.GetValueOrDefault(key, key), values);
    }

    public class TextFormatValue
    {
        private readonly double _value;

        public TextFormatValue(double value)
        {
            _value = value;
        }

        public override string ToString() => _value.ToString("0.00", CultureInfo.InvariantCulture);
    }
}

namespace org.ElvoMex.Core.Utils
{
    public static class ColorExtensions
    {
        public static Color SetA(this Color color, float a)
        {
            color.a = a;
            return color;
        }
    }
}

namespace org.ElvoMex.Tools.Anims
{
    // Stand-in for a renderer effect: it only counts how often it played.
    public class AxAnim : MonoBehaviour
    {
        public int Played { get; private set; }

        public void Play() => Played++;
    }
}
