// Small working replacement for the SolreTec.Common library; PlayerDevice is a plain stand-in for a player's device.
using org.ElvoMex.Core;
using org.ElvoMex.Core.Settings;
using TMPro;
using UnityEngine;

namespace SolreTec
{
    public static class CommonUtils
    {
        public static string Field(int index, string name) => $"P{index}{name}";

        public static string Event(int index, string name) => $"P{index}.Event.{name}";
    }
}

namespace SolreTec.Common.Tools.Indexing
{
    public interface IIndexed
    {
        int Index { get; set; }
    }

    public abstract class AIndexedBinder : MonoBehaviourPath, IIndexed
    {
        private int _index = -1;

        public int Index
        {
            get => _index;
            set
            {
                if (_index >= 0)
                {
                    Unbind();
                }

                _index = value;
                Bind();
            }
        }

        protected abstract void Bind();

        protected abstract void Unbind();

        private void OnDestroy()
        {
            if (_index >= 0)
            {
                Unbind();
            }
        }
    }

    public static class PlayerIndexing
    {
        public static void SetIndex(Component panel, int index)
        {
            foreach (var indexed in panel.GetComponentsInChildren<IIndexed>(true))
            {
                indexed.Index = index;
            }
        }
    }
}

namespace SolreTec.Common.Device
{
    public enum ECustomInputCode
    {
        Start,
        Bet,
        Cashout
    }

    public interface IPlayerDeviceSubscriber
    {
        void PlayerDeviceUpdate(APlayerDevice device);
    }

    public abstract class APlayerDevice
    {
        public int PlayerIndex { get; protected set; }
    }

    public class PlayerDevice : APlayerDevice
    {
        public PlayerDevice(int playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public void Attach(Component panel)
        {
            foreach (var subscriber in panel.GetComponentsInChildren<IPlayerDeviceSubscriber>(true))
            {
                subscriber.PlayerDeviceUpdate(this);
            }
        }

        public void Press(ECustomInputCode code, bool down) => Model.EventManager.Invoke(CommonUtils.Event(PlayerIndex, "DeviceBtn"), code, down);
    }
}

namespace SolreTec.Common.Internal.Middleware
{
    public enum MwBetStatus
    {
        Lose,
        Win
    }

    public class MwBet
    {
        public MwBetStatus Status { get; set; }

        public double Kf { get; set; }

        public long Win { get; set; }

        public override string ToString() => FormattableString.Invariant($"Status={Status} Kf={Kf} Win={Win}");
    }
}

namespace SolreTec.Common.Tools
{
    public class TextMPCacheSetter : MonoBehaviour
    {
        private string _text;
        private bool _blockSetText;

        public bool BlockSetText
        {
            get => _blockSetText;
            set
            {
                _blockSetText = value;

                if (!value)
                {
                    GetComponent<TMP_Text>().text = _text;
                }
            }
        }

        public void SetText(string text)
        {
            _text = text;
            BlockSetText = _blockSetText;
        }

        public void SetColor(Color color) => GetComponent<TMP_Text>().color = color;
    }
}

namespace SolreTec.Common.GameComponents.GameEvent.UIPopup
{
    public class PlayerPopupController : MonoBehaviour
    {
    }
}
