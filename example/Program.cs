// Starts two player panels and plays a short round through the Model as the game and its server would.
using log4net;
using log4net.Config;
using org.ElvoMex.Core.Settings;
using RocketFootball.Example;
using RocketFootball.UI.Player;
using static RocketGame.Game.EPilotPlayerStateType;
using SolreTec;
using SolreTec.Common.Device;
using SolreTec.Common.Internal.Middleware;
using UnityEngine;

// Routes log4net output of FootballPlayer's assembly to the console.
BasicConfigurator.Configure(LogManager.GetRepository(typeof(FootballPlayer).Assembly));

var panels = new[] { new Panel("Panel1"), new Panel("Panel2") };
// A zero-length frame: Awake and Start run for all components the constructors added, before Join
// indexes them.
PlayerLoop.Frame(0);
// Players 1 and 2, out of 2.
panels[0].Join(1, 2);
panels[1].Join(2, 2);

Step("currency, balance, bet; player 1 presses Bet, bet anim", 0.1f, () =>
{
    for (var player = 1; player <= 2; player++)
    {
        Set(player, "Currency", "EUR");
        Set(player, "Balance", 10000L * player);
        Set(player, "Bet", 100 * player);
    }

    panels[0].Device.Press(ECustomInputCode.Bet, true);
    Model.EventManager.Invoke(CommonUtils.Field(1, "OnBetAnim"));
});
Step("status Ready", 0.5f, () =>
{
    Set(1, "Status", Ready);
    Set(2, "Status", Ready);
});
Step("player 1 wins x2.50; player 2's win has no bet", 0.5f, () =>
{
    // PilotBet is written before Status, so it is already in the Model when Win arrives.
    Set(1, "PilotBet", new MwBet { Status = MwBetStatus.Win, Kf = 2.5, Win = 2500 });
    Set(1, "Status", Win);
    Set(1, "Balance", 12500L);
    Set(2, "Status", Win);
});
// No action: only time passes, 3 s after Win in all.
Step("win at 3 s", 2.5f, null);
Step("win ended", 1.5f, null);
Step("server: Ready; player 2 balance up", 0.3f, () =>
{
    Set(1, "Status", Ready);
    // The count-up is armed before the new balance lands, as in the tests.
    Model.EventManager.Invoke(CommonUtils.Event(2, "BalanceUpAnim"));
    Set(2, "Balance", 30000L);
});
Step("player 1 balance held", 0.1f, () =>
{
    // While held, the 12000 is expected to stay off the text until the next step releases it.
    Set(1, "BalanceUpdateBlock", true);
    Set(1, "Balance", 12000L);
});
Step("player 1 balance released", 0.1f, () => Set(1, "BalanceUpdateBlock", false));
Step("player 1 jackpot; server sends WinInfo", 0.5f, () =>
{
    Set(1, "JackpotShow", true);
    Set(1, "Status", WinInfo);
});
Step("player 1 jackpot off", 0.5f, () => Set(1, "JackpotShow", false));
Step("player 2 new ball", 0.5f, () => Set(2, "NewBallRingShow", true));
Step("player 2 new ball off", 0.5f, () => Set(2, "NewBallRingShow", false));
Step("player 1 error", 0.1f, () =>
{
    Set(1, "Error", "error.connection");
    Set(1, "ErrorVisible", true);
});
Step("player 1 error hidden", 0.1f, () => Set(1, "ErrorVisible", false));
Step("currency USD; format refresh", 0.1f, () =>
{
    Set(1, "Currency", "USD");
    Model.EventManager.Invoke("OnFormatRefresh");
});

// Writes key P{player}{field}; Model.Set fires its OnChanged only when the value differs from the
// stored one.
void Set(int player, string field, object value) => Model.Set(CommonUtils.Field(player, field), value);

void Step(string what, float seconds, Action action)
{
    action?.Invoke();

    // Time moves in 0.1 s frames: 0.5 s is 5 frames, and 2.5 s is 25.
    for (var frames = (int)Math.Round(seconds * 10); frames > 0; frames--)
    {
        PlayerLoop.Frame(0.1f);
    }

    Console.WriteLine($"-- {what}");
    // Prints each panel through its ToString.
    Array.ForEach(panels, Console.WriteLine);
}
