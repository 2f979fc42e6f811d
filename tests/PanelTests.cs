/*
 * Drives each Panel against the static Model and event bus. Every test builds its own panel, wakes
 * it with a zero frame, and joins it as the only player under a fresh number. It then drives the
 * panel through Set and Run and checks texts, animations and timer skins. log4net writes to an
 * in-memory appender, and handlers on OnLocalBalanceChange and OnSoundManagerPlay record what the
 * panel sends. Dispose destroys the panel so its behaviours get OnDestroy.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using org.ElvoMex.Core.Settings;
using RocketFootball.Data;
using RocketFootball.Example;
using RocketFootball.UI.Player;
using SolreTec;
using SolreTec.Common.Device;
using SolreTec.Common.Internal.Middleware;
using UnityEngine;
using Xunit;
using static RocketGame.Game.EPilotPlayerStateType;

namespace RocketFootball.Tests
{
    public class PanelTests : IDisposable
    {
        /// <summary>
        /// Cleared in the constructor after Join, so PopAllEvents only sees what the test itself
        /// triggers.
        /// </summary>
        private static readonly MemoryAppender _log = new MemoryAppender();
        private static int _lastPlayer;

        /// <summary>
        /// Runs once per test instance, giving each test a number no earlier test used. Values left
        /// in the static Model under an old key would stop Set from firing for an equal value.
        /// </summary>
        private readonly int _player = ++_lastPlayer;
        private readonly Panel _panel = new Panel("Panel");
        private readonly List<long> _localBalances = new List<long>();
        private readonly List<string> _sounds = new List<string>();

        static PanelTests()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(FootballPlayer).Assembly), _log);
        }

        public PanelTests()
        {
            PlayerLoop.Frame(0);
            _panel.Join(_player, 1);
            _log.Clear();
            // The player argument is ignored, so balances sent for any player land here.
            Model.EventManager.Bind<int, long>("OnLocalBalanceChange", (player, balance) => _localBalances.Add(balance));
            Model.EventManager.Bind<string>("OnSoundManagerPlay", _sounds.Add);
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_panel.Player.gameObject);
        }

        [Fact]
        public void Device_MovesThePanelToItsPlayer_BetIsFormatted()
        {
            // After Join(0, 1), the panel is attached to a device of player other, and that device
            // is expected to decide everything. other's bet of 200 shows as 2.00 while _player's
            // 100 is ignored. The press on the player-0 device leaves InputAnim at 0.
            var other = ++_lastPlayer;
            _panel.Join(0, 1);
            new PlayerDevice(other).Attach(_panel.Player);
            _panel.Device.Press(ECustomInputCode.Bet, true);
            Model.Set(CommonUtils.Field(other, "Bet"), 200);
            Set("Bet", 100);

            Assert.Equal(("2.00", 0), (_panel.Bet.text, _panel.InputAnim.Shown));
        }

        [Fact]
        public void Balance_IsFormattedNeverBelowZeroAndSentUnlessHeld()
        {
            Set("Currency", "EUR");
            Set("Balance", 123456L);
            Assert.Equal(("1234.56 EUR", 1f), (_panel.Balance.text, _panel.Balance.color.a));
            // A negative balance is expected to show as 0.00, with the text dimmed to alpha 0.8.
            Set("Balance", -5L);
            Assert.Equal(("0.00 EUR", 0.8f), (_panel.Balance.text, _panel.Balance.color.a));

            // While held, 700 stays off the text and is never sent as a local balance; releasing
            // the block shows 7.00 EUR.
            Set("BalanceUpdateBlock", true);
            Set("Balance", 700L);
            Assert.Equal("0.00 EUR", _panel.Balance.text);
            Set("BalanceUpdateBlock", false);
            Assert.Equal("7.00 EUR", _panel.Balance.text);
            Assert.Equal(new[] { 123456L, -5L }, _localBalances);
        }

        [Fact]
        public void Status_ReachesSubscribersAndTimer_OnlyReadyAgain()
        {
            Set("Status", Ready);
            Run(0.5f);
            _panel.Timer.SetSkin(Empty);
            // Refresh re-fires the stored Ready, which Set would skip as unchanged. The timer is
            // expected to take Ready again, while a re-fired WinInfo below leaves it Empty.
            Model.Refresh(CommonUtils.Field(_player, "Status"));
            Run(0.05f);
            Assert.Equal(("Ready", 1f, Ready), (OpenPanel().name, _panel.Filling.alpha.alpha, _panel.Timer.Skin));

            Set("Status", WinInfo);
            _panel.Timer.SetSkin(Empty);
            Model.Refresh(CommonUtils.Field(_player, "Status"));
            Assert.Equal(Empty, _panel.Timer.Skin);
        }

        [Fact]
        public void Win_ShowsKfAndWinThenCountsTheBalanceUp()
        {
            Set("Balance", 10000L);
            Set("PilotBet", new MwBet { Status = MwBetStatus.Win, Kf = 2.5, Win = 2500 });
            Set("Status", Win);
            Set("Balance", 12500L);
            Assert.Equal(new[] { "you_win" }, _sounds);
            Assert.Equal(("x2.50", "25.00", Win), (_panel.Kf.text, _panel.Win.text, _panel.Timer.Skin));

            Run(0.15f);
            Assert.True(_panel.Rings.GetBool("Show"));
            Run(1f);
            Assert.Equal(WinInfo, _panel.Timer.Skin);
            // Balance 10000 rises by the 2500 win. 112.40 means 1240 of it has been counted by
            // 3.25 s, and by 3.95 s the full 125.00 shows and the rings are off.
            Run(2.1f);
            Assert.Equal("112.40", _panel.Balance.text);
            Run(0.7f);
            Assert.Equal(("125.00", false), (_panel.Balance.text, _panel.Rings.GetBool("Show")));
            Assert.Equal(12500L, _localBalances.Last());
        }

        [Fact]
        public void Win_WithALosingBetFallsBackToReady()
        {
            Set("PilotBet", new MwBet { Status = MwBetStatus.Lose });
            Set("Status", Win);

            // A losing bet under Win is expected to fall back to Ready, log an error and play no
            // sound.
            Assert.Equal(Ready, _panel.Timer.Skin);
            Assert.Contains(_log.PopAllEvents(), e => e.Level == Level.Error);
            Assert.Empty(_sounds);
        }

        [Fact]
        public void BalanceUp_CountsOverHalfASecond_NotDuringJackpot()
        {
            Set("Balance", 10000L);
            Model.EventManager.Invoke(CommonUtils.Event(_player, "BalanceUpAnim"));
            Set("Balance", 20000L);
            Run(0.25f);
            // Counting 10000 to 20000 over 0.5 s gives 15000 at 0.25 s, shown as 150.00.
            Assert.Equal(("150.00", 1), (_panel.Balance.text, _panel.BalanceBack.Played));
            Run(0.3f);
            Assert.Equal(("200.00", 20000L), (_panel.Balance.text, _localBalances.Last()));

            // During a jackpot the count-up is skipped: BalanceBack stays at one play and 300.00
            // shows at once.
            Set("JackpotShow", true);
            Model.EventManager.Invoke(CommonUtils.Event(_player, "BalanceUpAnim"));
            Set("Balance", 30000L);
            Run(0.3f);
            Assert.Equal((1, "300.00"), (_panel.BalanceBack.Played, _panel.Balance.text));
        }

        [Fact]
        public void Error_ShowsTheKeyWhereNoTextAndTogglesTheObject()
        {
            Set("Error", "error.unknown");
            Set("ErrorVisible", true);
            Assert.Equal(("error.unknown", true), (_panel.Error.text, _panel.Error.gameObject.activeSelf));
            Set("ErrorVisible", false);
            Assert.False(_panel.Error.gameObject.activeSelf);
        }

        [Fact]
        public void Jackpot_HoldsStatusesUntilItEnds()
        {
            Set("Status", Ready);
            Set("JackpotShow", true);
            Set("Status", WinInfo);
            Assert.Equal(Jp, _panel.Timer.Skin);
            Set("JackpotShow", false);
            Assert.Equal(WinInfo, _panel.Timer.Skin);
        }

        [Fact]
        public void Button_ShowsInputAnim_BetAnimPlays()
        {
            _panel.Device.Press(ECustomInputCode.Bet, true);
            Model.EventManager.Invoke(CommonUtils.Field(_player, "OnBetAnim"));

            Assert.Equal((1, 1), (_panel.InputAnim.Shown, _panel.BetBack.Played));
        }

        [Fact]
        public void FormatRefresh_RedrawsBalanceAndRefreshesBetIndex()
        {
            var betIndex = 0;
            // Counts OnChanged events on the player's BetIndex key; the refresh is expected to
            // fire it once.
            Model.EventManager.Bind(CommonUtils.Field(_player, "BetIndex").OnChanged(), () => betIndex++);
            Set("Balance", 100L);
            Set("Currency", "USD");
            Model.EventManager.Invoke("OnFormatRefresh");

            Assert.Equal(("1.00 USD", 1), (_panel.Balance.text, betIndex));
        }

        [Fact]
        public void PilotBet_IsLogged()
        {
            Set("PilotBet", new MwBet { Status = MwBetStatus.Win, Kf = 2, Win = 200 });

            // Kf 2 prints as 2 through MwBet's invariant ToString, hence the expected ending.
            Assert.Contains(_log.PopAllEvents(), e => e.Level == Level.Info && e.RenderedMessage.EndsWith("BET=Status=Win Kf=2 Win=200"));
        }

        [Fact]
        public void Filling_ClosesThenOpensTheGroupOfTheState()
        {
            Set("Status", Ready);
            Run(0.5f);
            Set("JackpotShow", true);
            Run(0.1f);
            // The filling fades over 0.2 s, so at 0.1 s Ready is half closed at alpha 0.5. At 0.3
            // s Jp is half open, and its green is 0.5 as the third group.
            Assert.Equal(("Ready", 0.5f), (OpenPanel().name, (float)Math.Round(_panel.Filling.alpha.alpha, 2)));
            Run(0.2f);
            Assert.Equal(("Jp", 0.5f, 0.5f), (OpenPanel().name, (float)Math.Round(_panel.Filling.alpha.alpha, 2), OpenPanel().color.g));
        }

        [Fact]
        public void NewBall_ShowsItsPanelAndHoldsStates()
        {
            // NewBallRingShow is set before Ready, and the NewBall group is expected to win over
            // Ready until it is switched off.
            Set("NewBallRingShow", true);
            Set("Status", Ready);
            Run(0.5f);
            Assert.Equal("NewBall", OpenPanel().name);
            Set("NewBallRingShow", false);
            Run(0.5f);
            Assert.Equal("Ready", OpenPanel().name);
        }

        [Fact]
        public void Join_SetsBordersAndBallAnchor()
        {
            Assert.Equal((1, _player), (_panel.Borders.PlayerAll, _panel.Borders.IndexThis));
            Assert.Equal("BallAnchor", Model.Get<Transform>(CommonUtils.Field(_player, "BallAnchor")).name);
        }

        [Fact]
        public void Glow_RunsAlongTheCurveAndAgain()
        {
            Run(0.5f);
            Assert.Equal(0.5f, _panel.Glow.material.GetFloat("_Glow"), 0.01f);
            Run(0.7f);
            // The curve takes one second and then starts again, so 1.2 s gives 0.2.
            Assert.Equal(0.2f, _panel.Glow.material.GetFloat("_Glow"), 0.01f);
        }

        [Theory]
        [InlineData(25000, 3.5f)]
        [InlineData(90000, 5f)]
        public void CountUpTime_GrowsWithTheWinBetweenItsBounds(long win, float seconds)
        {
            // 25000 gives 1 + 2.5 = 3.5 s; 90000 gives 10, clamped to 5.
            Assert.Equal(seconds, FootballCfg.GetTimeCounterFromValue(win), 0.001f);
        }

        /// <summary>
        /// Single throws unless exactly one group image is active.
        /// </summary>
        private UnityEngine.UI.Image OpenPanel() => _panel.Filling.GetComponentsInChildren<UnityEngine.UI.Image>(true).Single(i => i.gameObject.activeSelf);

        private void Set(string field, object value) => Model.Set(CommonUtils.Field(_player, field), value);

        private static void Run(float seconds)
        {
            // 10 ms frames: 0.15 s is 15 frames.
            for (var frames = (int)Math.Round(seconds * 100); frames > 0; frames--)
            {
                PlayerLoop.Frame(0.01f);
            }
        }
    }
}
