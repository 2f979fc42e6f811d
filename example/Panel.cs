// Unity's part: builds a player's panel as the scene would; Join gives it its player as the game does.
using System.Collections;
using System.Reflection;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.Tools.Anims;
using RocketFootball.UI.MaterialAnim;
using RocketFootball.UI.Player;
using State = RocketGame.Game.EPilotPlayerStateType;
using RocketGame.UI;
using RocketGame.UI.Players;
using SolreTec;
using SolreTec.Common.Device;
using SolreTec.Common.GameComponents.GameEvent.UIPopup;
using SolreTec.Common.Tools;
using SolreTec.Common.Tools.Indexing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RocketFootball.Example
{
    /// <summary>
    /// Builds the object tree a FootballPlayer gets from a scene: children sit under the player's
    /// object, private fields of the player and its filling are set by reflection, and the public
    /// fields expose the same components to tests and ToString.
    /// </summary>
    public class Panel
    {
        public readonly FootballPlayer Player;
        public readonly RocketPlayerTimer Timer;
        public readonly RocketPlayerInputAnim InputAnim;
        public readonly Animator Rings;
        public readonly TMP_Text Error, Bet, Kf, Win, Balance;
        public readonly RocketPlayerBorders Borders;
        public readonly AxAnim BalanceBack, BetBack;
        public readonly FootballPlayerFilling Filling;
        public readonly Image Glow;
        public PlayerDevice Device;

        public Panel(string name)
        {
            // Assigned first because Child parents every new object to Player.
            Player = new GameObject(name).AddComponent<FootballPlayer>();
            // Property names must match FootballPlayer's field names. Initializers run in order,
            // so Error and Balance are set before the lines that read their gameObject. The cache
            // setter and the counter go on Balance's own object, beside its TMP_Text.
            Serialize(Player, new
            {
                _timer = Timer = Child<RocketPlayerTimer>("Timer"),
                _inputAnim = InputAnim = Child<RocketPlayerInputAnim>("InputAnim"),
                _popups = Child<PlayerPopupController>("Popups"),
                _winAnimRings = Rings = Child<Animator>("Rings"),
                _tError = Error = Child<TMP_Text>("Error"),
                _tBet = Bet = Child<TMP_Text>("Bet"),
                _tKf = Kf = Child<TMP_Text>("Kf"),
                _tWin = Win = Child<TMP_Text>("Win"),
                _goError = Error.gameObject,
                _tBalance = (Balance = Child<TMP_Text>("Balance")).gameObject.AddComponent<TextMPCacheSetter>(),
                _tBalanceAnim = Balance.gameObject.AddComponent<RocketTextAnimCounterMP>(),
                _playerBorders = Borders = Child<RocketPlayerBorders>("Borders"),
                _animBalanceBack = BalanceBack = Child<AxAnim>("BalanceBack"),
                _animBetBack = BetBack = Child<AxAnim>("BetBack")
            });

            Filling = Child<FootballPlayerFilling>("Filling");
            // The data type is private and nested, so it is looked up by name and the list type is
            // built at run time. A wrong name gives null, and MakeGenericType then throws.
            var itemType = typeof(FootballPlayerFilling).GetNestedType("FootballPlayerStatusFillingData", BindingFlags.NonPublic);
            var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));

            // One image per group, named after its first state and hidden at start.
            foreach (var types in new[] { new[] { State.Ready }, new[] { State.Win, State.WinInfo }, new[] { State.Jp }, new[] { State.NewBall } })
            {
                var image = Child<Image>(types[0].ToString(), Filling);
                image.gameObject.SetActive(false);
                // Count is read before Add, so green runs 0, 0.25, 0.5, 0.75.
                items.Add(Serialize(Activator.CreateInstance(itemType), new { types = types.ToList(), panel = image.gameObject, image, color = new Color(1, items.Count / 4f, 0, 1) }));
            }

            // Fades the filling's CanvasGroup alpha up or down over 0.2 s.
            Serialize(Filling, new { items, openAnim = AnimationCurve.Linear(0, 0, 1, 1), closeAnim = AnimationCurve.Linear(0, 1, 1, 0), timeAnim = 0.2f, alpha = Filling.gameObject.AddComponent<CanvasGroup>() });

            // Not stored; ToString finds it again through the Model.
            Child<FootballPlayerBallAnchor>("BallAnchor");
            Glow = Child<Image>("Glow");
            // Drives the material float _Glow from 0 to 1 in one second.
            Serialize(Glow.gameObject.AddComponent<UIMaterialFloatFieldAnimator>(), new { _startValue = 0f, _endValue = 1f, _fieldName = "_Glow", _time = 1f, _curve = AnimationCurve.Linear(0, 0, 1, 1) });
        }

        /// <summary>
        /// May be called again; indexes are then reassigned and Device is replaced. players feeds
        /// the border settings together with this panel's number.
        /// </summary>
        public void Join(int player, int players)
        {
            PlayerIndexing.SetIndex(Player, player);
            Device = new PlayerDevice(player);
            Device.Attach(Player);
            Player.SetBorderSettings(players, player);
        }

        public override string ToString()
        {
            // Null when every group is hidden, and then printed as '-'.
            var open = Filling.GetComponentsInChildren<Image>(true).FirstOrDefault(i => i.gameObject.activeSelf);
            var anchor = Model.Get<Transform>(CommonUtils.Field(Player.Index, "BallAnchor"));

            return $"{Player.name}: balance '{Balance.text}' bet '{Bet.text}' kf '{Kf.text}' win '{Win.text}' error '{Error.text}' {(Error.gameObject.activeSelf ? "shown" : "hidden")}"
                + $" | filling {open?.name ?? "-"} alpha {Filling.alpha.alpha:0.00} timer {Timer.Skin} rings {Rings.GetBool("Show")}"
                + $" | input {InputAnim.Shown} bet anim {BetBack.Played} | anchor {anchor?.name} glow {Glow.material.GetFloat("_Glow"):0.00}";
        }

        /// <summary>
        /// Copies each public property of fields into the same-named instance field of target's
        /// run-time type, public or not. Private fields of a base class are not found, and a name
        /// with no such field throws NullReferenceException. Returns target so calls can be nested.
        /// </summary>
        private static T Serialize<T>(T target, object fields)
        {
            foreach (var field in fields.GetType().GetProperties())
            {
                target.GetType().GetField(field.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, field.GetValue(fields));
            }

            return target;
        }

        /// <summary>
        /// Parents to the player object unless parent is given.
        /// </summary>
        private T Child<T>(string name, Component parent = null) where T : Component, new()
        {
            var child = new GameObject(name).AddComponent<T>();
            child.transform.parent = (parent ?? Player).transform;
            return child;
        }
    }
}
