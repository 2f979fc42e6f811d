// Small working replacement for the RocketGame base game library; its renderer parts only keep what they are told.
using System.Globalization;
using log4net;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Settings;
using RocketGame.Game;
using RocketGame.Tools;
using TMPro;
using UnityEngine;

namespace RocketGame.Game
{
    public enum EPilotPlayerStateType
    {
        Empty,
        Ready,
        Win,
        WinInfo,
        Jp,
        NewBall
    }

    public interface IPlayerStateSubscriber
    {
        void SetState(EPilotPlayerStateType state);
    }
}

namespace RocketGame.Tools
{
    public static class GameUtils
    {
        public static string GetFormattedValueString(long value, string currency)
        {
            var text = (value / 100m).ToString("0.00", CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(currency) ? text : text + " " + currency;
        }
    }
}

namespace RocketGame.UI.State
{
    public abstract class ARocketStateBehaviour : MonoBehaviourPath
    {
        private readonly List<Action> _awake = new List<Action>();
        private readonly List<Action> _start = new List<Action>();
        private readonly List<Action> _destroy = new List<Action>();

        protected ILog Log => LogManager.GetLogger(GetType());

        protected void AddAwake(Action action) => _awake.Add(action);

        protected void AddStart(Action action) => _start.Add(action);

        protected void AddDestroy(Action action) => _destroy.Add(action);

        protected void AutoBind(string name, Action action)
        {
            Model.EventManager.Bind(name, action);
            AddDestroy(() => Model.EventManager.UnBind(name, action));
        }

        protected abstract void SetBetStatus();

        protected abstract void SetPlayStatus();

        protected abstract void SetLoseStatus();

        private void Awake() => _awake.ForEach(a => a());

        private void Start() => _start.ForEach(a => a());

        private void OnDestroy() => _destroy.ForEach(a => a());
    }
}

namespace RocketGame.UI
{
    public class RocketTextAnimCounterMP : MonoBehaviourPath
    {
        private long _value;

        public float ColorAnimTime { get; private set; }

        public float ScaleAnimTo { get; private set; }

        public void SetHardText(long value) => _value = value;

        public void SetTextAnim(float time, long value, string currency)
        {
            var from = _value;
            _value = value;

            Path = CPath.Create().EasingLinear(time, 0, 1, p =>
            {
                GetComponent<TMP_Text>().text = GameUtils.GetFormattedValueString(from + (long)Math.Round((value - from) * (double)p), currency);
            });
        }

        public void ColorAnim(float time) => ColorAnimTime = time;

        public void ScaleAnim(float timeUp, float timeDown, float timeHold, float scale) => ScaleAnimTo = scale;
    }
}

namespace RocketGame.UI.Players
{
    public class RocketPlayerTimer : MonoBehaviour
    {
        public EPilotPlayerStateType Skin { get; private set; }

        public void SetSkin(EPilotPlayerStateType state) => Skin = state;
    }

    public class RocketPlayerInputAnim : MonoBehaviour
    {
        public int Shown { get; private set; }

        public void Show() => Shown++;
    }

    public class RocketPlayerBorders : MonoBehaviour
    {
        public int PlayerAll { get; private set; }

        public int IndexThis { get; private set; }

        public void SetBorderSettings(int playerAll, int indexThis)
        {
            PlayerAll = playerAll;
            IndexThis = indexThis;
        }
    }
}
