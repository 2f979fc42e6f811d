/*
 * Drives one player's seat UI from per-player model fields keyed by Index: status, bet, balance,
 * error, jackpot overlay and device buttons. Index starts at -1, and PlayerDeviceUpdate assigns it
 * and binds the handlers; UnBind also runs on destroy. Status goes through SetState to every child
 * IPlayerStateSubscriber and to the timer skin. While the jackpot overlay is shown, incoming
 * statuses are only cached. Win and balance-up animations set a local balance block, so model
 * balance changes update _balance but leave _balanceDisplayed behind until the count-up finishes
 * and reports OnLocalBalanceChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Coffee.UIParticle;
using log4net;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.Core.Translation;
using org.ElvoMex.Core.Utils;
using org.ElvoMex.Extensions.WebGameStorage.Models;
using org.ElvoMex.Tools;
using org.ElvoMex.Tools.Anims;
using org.ElvoMex.Tools.Anims.AnimCore;
using RavingBots.MultiInput;
using RocketFootball.Data;
using RocketGame;
using RocketGame.Game;
using RocketGame.Game.MiniRoundGame;
using RocketGame.Tools;
using RocketGame.UI;
using RocketGame.UI.Players;
using RocketGame.UI.State;
using SolreTec;
using SolreTec.Common.Device;
using SolreTec.Common.GameComponents.GameControllers;
using SolreTec.Common.GameComponents.GameEvent.Popup;
using SolreTec.Common.GameComponents.GameEvent.UIPopup;
using SolreTec.Common.GameComponents.GameEvent.UIPopup.PopupStat.PayTable;
using SolreTec.Common.GameComponents.GameEvent.UIPopup.PopupStat.UI;
using SolreTec.Common.GameComponents.GameEvent.UIPopup.PopupStat.UI.UiItemData;
using SolreTec.Common.GameComponents.UI.BackController;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Common.Tools;
using TMPro;
using UnityEngine;

namespace RocketFootball.UI.Player
{
    public class FootballPlayer : ARocketStateBehaviour, IPlayerDeviceSubscriber
    {
        [SerializeField] private RocketPlayerTimer _timer;

        [SerializeField] private RocketPlayerInputAnim _inputAnim;

        [SerializeField] private PlayerPopupController _popups;

        [SerializeField] private Animator _winAnimRings;

        [SerializeField] private TMP_Text _tError;

        [SerializeField] private TMP_Text _tBet;
        [SerializeField] private TMP_Text _tKf;
        [SerializeField] private TMP_Text _tWin;

        [SerializeField] private GameObject _goError;

        [SerializeField] private TextMPCacheSetter _tBalance;
        [SerializeField] private RocketTextAnimCounterMP _tBalanceAnim;

        [SerializeField] private RocketPlayerBorders _playerBorders;

        [SerializeField] private AxAnim _animBalanceBack;
        [SerializeField] private AxAnim _animBetBack;

        /// <summary>
        /// _balance is the latest model balance. _balanceDisplayed is the value last shown and
        /// reported, and it is where each count-up animation starts.
        /// </summary>
        private long _balance;
        private long _balanceDisplayed;

        /// <summary>
        /// Last state applied by SetState, which skips repeats of it unless forced.
        /// </summary>
        private EPilotPlayerStateType _footballStatus;

        /// <summary>
        /// While _isCachingStatus is set, model status changes are stored here instead of applied,
        /// and the jackpot-hide path reapplies the stored value.
        /// </summary>
        private EPilotPlayerStateType _cacheStatus;
        private bool _isCachingStatus;

        /// <summary>
        /// Set during this object's own balance animations and ORed with the model's
        /// BalanceUpdateBlock field.
        /// </summary>
        private bool _localBalanceUpdateBlock;


        private long Balance => Model.GetLong(CommonUtils.Field(Index, nameof(Balance)));
        private int Bet => Model.GetInt(CommonUtils.Field(Index, nameof(Bet)));

        private MwBet FootballBet => Model.Get<MwBet>(CommonUtils.Field(Index, "PilotBet"));
        private string Currency => Model.GetString(CommonUtils.Field(Index, "Currency"));

        /// <summary>
        /// -1 means no device yet. PlayerDeviceUpdate relies on this value to skip UnBind on the
        /// first assignment.
        /// </summary>
        public int Index { get; private set; } = -1;

        private List<IPlayerStateSubscriber> _playerStateSubscribers;

        /// <summary>
        /// Lifecycle work is registered with the base class's awake, start and destroy lists, so
        /// handlers are unbound when the object is destroyed.
        /// </summary>
        public FootballPlayer()
        {
            AddAwake(AwakeThis);
            
            AddStart(StartThis);

            AddDestroy(UnBind);
        }

        private void AwakeThis()
        {
            // Passing true also collects inactive children, so hidden panels still receive state
            // changes.
            _playerStateSubscribers = GetComponentsInChildren<IPlayerStateSubscriber>(true).ToList();
            
            OnErrorVisibleChanged(false);

            // Runs before any device has set Index, so it reads the status field for index -1.
            OnPlayerStatusChanged();
        }

        /// <summary>
        /// The balance text is blocked when either the model flag or the local animation flag is
        /// set.
        /// </summary>
        private bool BalanceUpdateBlock => Model.GetBool(CommonUtils.Field(Index, "BalanceUpdateBlock")) || _localBalanceUpdateBlock;

        
        protected void StartThis()
        {
            OnBetChanged();
            OnBalanceChanged();

            AutoBind("OnFormatRefresh", OnFormatRefresh);
        }


        protected void OnFormatRefresh()
        {
            OnBalanceChanged();

            Model.Refresh(CommonUtils.Field(Index, "BetIndex"));
        }


        /// <summary>
        /// Ready is applied hard, so subscribers get it again even if Ready is already current. Win
        /// only starts the animation when the player is not already in Win, so a repeated Win event
        /// is ignored. Any other status is applied normally.
        /// </summary>
        public void OnPlayerStatusChanged()
        {
            EPilotPlayerStateType status = Model.Get(CommonUtils.Field(Index, "Status"), EPilotPlayerStateType.Empty);

            if (_isCachingStatus)
            {
                _cacheStatus = status;
                return;
            }


            switch (status)
            {
                case EPilotPlayerStateType.Ready:
                    SetState(status, true);
                    break;
                case EPilotPlayerStateType.Win:
                    if (_footballStatus != EPilotPlayerStateType.Win)
                    {
                        ShowWinAnim();
                    }
                    break;
                default:
                    SetState(status);
                    break;
            }
        }


        /// <summary>
        /// Checks that the bet really won; otherwise it falls back to Ready and logs. The timed
        /// path shows the rings at 0.13 s, sets the model status to WinInfo at 1.13 s, and starts
        /// the balance count at 2.63 s. It finishes at 2.63 s plus the count time; for example, a 2
        /// s count ends at 4.63 s.
        /// </summary>
        public void ShowWinAnim()
        {
            MwBet bet = FootballBet;

            if (bet == null || bet.Status != MwBetStatus.Win)
            {
                SetState(EPilotPlayerStateType.Ready);
                Log.Error(string.Format("Player {0} win event fail. NULL={1}, Status={2}", Index, bet == null, bet?.Status));
                return;
            }

            Model.EventManager.Invoke("OnSoundManagerPlay", "you_win");

            SetState(EPilotPlayerStateType.Win);

            // Blocks the balance text so that model balance changes during the animation only
            // update _balance, and the count runs from the old displayed value.
            SetLocalBalanceBlock(true);

            _tKf.text = Text.Get("app.values.format.kf", new TextFormatValue(bet.Kf));
            _tWin.text = GameUtils.GetFormattedValueString(bet.Win, Currency);

            // The count duration comes from the win amount, and the same value sets both the
            // count-up and the final wait.
            float timeTextAnim = FootballCfg.GetTimeCounterFromValue(bet.Win);

            Path = CPath.Create()
                
                .Wait(0.13f)
                .Action(() =>
                {
                    _winAnimRings.SetBool("Show", true);
                })
                
                .Wait(1f)
                .Action(() =>
                {
                    // Writing the model status re-enters OnPlayerStatusChanged through the Status
                    // binding, and the default branch applies WinInfo.
                    Model.Set(CommonUtils.Field(Index, "Status"), EPilotPlayerStateType.WinInfo);
                })

                .Wait(1.5f)
                .Action(() =>
                {
                    _tBalanceAnim.SetHardText(_balanceDisplayed);
                    // The count runs from the last displayed value to the current balance, with
                    // negatives clamped to 0 as in OnBalanceChanged.
                    _tBalanceAnim.SetTextAnim(timeTextAnim, Math.Max(0, _balance), Currency);

                    _animBalanceBack.Play();

                    _tBalanceAnim.ColorAnim(timeTextAnim);
                    _tBalanceAnim.ScaleAnim(timeTextAnim * 0.2f, timeTextAnim * 0.2f, timeTextAnim * 0.6f, 1.1f);
                })
                
                .Wait(timeTextAnim)
                .Action(() =>
                {
                    _winAnimRings.SetBool("Show", false);
                    // Syncs the displayed value and reports it only after the count completes, and
                    // then lifts the local block.
                    _balanceDisplayed = _balance;
                    
                    Model.EventManager.Invoke("OnLocalBalanceChange", Index, _balance);

                    SetLocalBalanceBlock(false);
                })
                ;
        }

        public void SetBorderSettings(int playerAll, int indexThis)
        {
            _playerBorders.SetBorderSettings(playerAll, indexThis);
        }


        protected void OnDeviceEvent(ECustomInputCode code, bool down)
        {
            ClickEvent(code);
        }


        /// <summary>
        /// Skipped in Win, WinInfo and Jp, because the win sequence handles the balance text there.
        /// Otherwise it runs a fixed 0.5 s count-up from the displayed value to the current
        /// balance.
        /// </summary>
        protected void OnBalanceUpAnim()
        {
            float timeTextAnim = 0.5f;

            if (_footballStatus == EPilotPlayerStateType.Win || _footballStatus == EPilotPlayerStateType.WinInfo || _footballStatus == EPilotPlayerStateType.Jp)
            {
                return;
            }

            SetLocalBalanceBlock(true);

            Path = CPath.Create()
                .Action(() =>
                {
                    if (_animBalanceBack != null)
                    {
                        _animBalanceBack.Play();
                    }

                    _tBalanceAnim.SetHardText(_balanceDisplayed);
                    _tBalanceAnim.SetTextAnim(timeTextAnim, Math.Max(0, _balance), Currency);
                    _tBalanceAnim.ColorAnim(timeTextAnim);
                    _tBalanceAnim.ScaleAnim(timeTextAnim * 0.2f, timeTextAnim * 0.2f, timeTextAnim * 0.6f, 1.1f);
                })
                .Wait(timeTextAnim)
                .Action(() =>
                {
                    SetLocalBalanceBlock(false);
                    
                    _balanceDisplayed = _balance;

                    Model.EventManager.Invoke("OnLocalBalanceChange", Index, _balance);
                });
        }



        /// <summary>
        /// Always stores the new balance. Only when the text setter is not blocked does it also
        /// move _balanceDisplayed and report OnLocalBalanceChange. A blocked change is reported
        /// later by whichever animation holds the block.
        /// </summary>
        protected void OnBalanceChanged()
        {
            long newValue = Balance;

            _balance = newValue;

            if (!_tBalance.BlockSetText)
            {
                _balanceDisplayed = newValue;
                            
                Model.EventManager.Invoke("OnLocalBalanceChange", Index, newValue);
            }

            _tBalance.SetText(GameUtils.GetFormattedValueString(Math.Max(0,newValue), Currency));
            // Zero or negative balances show as 0 in white at 80% alpha; for example, a balance of
            // -5 shows a dimmed 0.
            _tBalance.SetColor(newValue > 0 ? Color.white : Color.white.SetA(0.8f));
        }

        protected void OnErrorChanged(string text)
        {
            _tError.text = Text.Get(text);
        }

        /// <summary>
        /// Ignores its argument and reads the P{Index}ErrorVisible field from the model directly.
        /// </summary>
        protected void OnErrorVisibleChanged(bool errorVisible)
        {
            _goError.SetActive(Model.GetBool(string.Format("P{0}ErrorVisible", Index)));
        }


        private void OnFootballBetChanged()
        {
            MwBet bet = FootballBet;

            if (bet != null)
            {
                Log.Info(string.Format("player {0} BET={1}", Index, bet));
            }
        }


        private void OnBetChanged()
        {
            _tBet.text = GameUtils.GetFormattedValueString(Bet, Currency);
        }


        private void OnBetAnim()
        {
            _animBetBack.Play();
        }



        private void ClickEvent(ECustomInputCode code)
        {
            if (_inputAnim != null)
            {
                _inputAnim.Show();
            }
        }


        /// <summary>
        /// Without hard, setting the current state again is a no-op. Otherwise the state is
        /// recorded and passed to each subscriber and to the timer skin.
        /// </summary>
        private void SetState(EPilotPlayerStateType playerState, bool hard = false)
        {
            if (_footballStatus == playerState && !hard)
            {
                return;
            }

            _footballStatus = playerState;

            _playerStateSubscribers.ForEach(p =>
            {
                p.SetState(_footballStatus);
            });

            _timer.SetSkin(playerState);
        }

        /// <summary>
        /// On show, it remembers the current state and switches to Jp, and later status events only
        /// overwrite the cache. On hide, caching stops and the last cached status is applied. That
        /// is the pre-jackpot state unless a status event arrived meanwhile.
        /// </summary>
        private void OnJackpotShowChanged(bool show)
        {
            _isCachingStatus = show;

            if (show)
            {
                _cacheStatus = _footballStatus;
                SetState(EPilotPlayerStateType.Jp);
            }
            else
            {
                SetState(_cacheStatus);
            }
        }

        private void OnNewBallShowChanged(bool show)
        {
            _isCachingStatus = show;

            if (show)
            {
                _cacheStatus = _footballStatus;
                SetState(EPilotPlayerStateType.NewBall);
            }
            else
            {
                SetState(_cacheStatus);
            }
        }


        /// <summary>
        /// Every key includes Index, so this must run after Index is set. UnBind must mirror these
        /// keys and handlers exactly for the removal to match.
        /// </summary>
        protected virtual void Bind()
        {
            Model.EventManager.Bind(CommonUtils.Field(Index, "Status").OnChanged(), OnPlayerStatusChanged);
            
            Model.EventManager.Bind(CommonUtils.Field(Index, "PilotBet").OnChanged(), OnFootballBetChanged);
            
            Model.EventManager.Bind(CommonUtils.Field(Index, nameof(Balance)).OnChanged(), OnBalanceChanged);
            Model.EventManager.Bind(CommonUtils.Field(Index, nameof(Bet)).OnChanged(), OnBetChanged);
            Model.EventManager.Bind<bool>(CommonUtils.Field(Index, "JackpotShow").OnChanged(), OnJackpotShowChanged);

            Model.EventManager.Bind<string>(CommonUtils.Field(Index, "Error").OnChanged(), OnErrorChanged);
            Model.EventManager.Bind<bool>(CommonUtils.Field(Index, "ErrorVisible").OnChanged(), OnErrorVisibleChanged);

            Model.EventManager.Bind(CommonUtils.Field(Index, "OnBetAnim"), OnBetAnim);

            Model.EventManager.Bind(CommonUtils.Event(Index, "BalanceUpAnim"), OnBalanceUpAnim);
            

            Model.EventManager.Bind(CommonUtils.Field(Index, "BalanceUpdateBlock").OnChanged(), OnBalanceUpdateBlock);
            
            
            Model.EventManager.Bind<ECustomInputCode, bool>(CommonUtils.Event(Index, "DeviceBtn"), OnDeviceEvent);
        }


        protected virtual void UnBind()
        {
            Model.EventManager.UnBind(CommonUtils.Field(Index, "Status").OnChanged(), OnPlayerStatusChanged);
            
            Model.EventManager.UnBind(CommonUtils.Field(Index, "PilotBet").OnChanged(), OnFootballBetChanged);

            Model.EventManager.UnBind(CommonUtils.Field(Index, nameof(Balance)).OnChanged(), OnBalanceChanged);
            Model.EventManager.UnBind(CommonUtils.Field(Index, nameof(Bet)).OnChanged(), OnBetChanged);
            Model.EventManager.UnBind<bool>(CommonUtils.Field(Index, "JackpotShow").OnChanged(), OnJackpotShowChanged);

            Model.EventManager.UnBind<string>(CommonUtils.Field(Index, "Error").OnChanged(), OnErrorChanged);
            Model.EventManager.UnBind<bool>(CommonUtils.Field(Index, "ErrorVisible").OnChanged(), OnErrorVisibleChanged);

            Model.EventManager.UnBind(CommonUtils.Field(Index, "OnBetAnim"), OnBetAnim);

            Model.EventManager.UnBind(CommonUtils.Event(Index, "BalanceUpAnim"), OnBalanceUpAnim);
            
            Model.EventManager.UnBind(CommonUtils.Field(Index, "BalanceUpdateBlock").OnChanged(), OnBalanceUpdateBlock);
            
            Model.EventManager.UnBind<ECustomInputCode, bool>(CommonUtils.Event(Index, "DeviceBtn"), OnDeviceEvent);
        }


        /// <summary>
        /// Recomputes the combined block right away so the text setter follows the local flag.
        /// </summary>
        protected void SetLocalBalanceBlock(bool block)
        {
            _localBalanceUpdateBlock = block;

            OnBalanceUpdateBlock();
        }


        /// <summary>
        /// Also bound to the model's BalanceUpdateBlock change, so either source updates the
        /// setter.
        /// </summary>
        protected void OnBalanceUpdateBlock()
        {
            _tBalance.BlockSetText = BalanceUpdateBlock;
        }



        /// <summary>
        /// Left empty, because this class applies status through SetState.
        /// </summary>
        protected override void SetBetStatus() { }
        protected override void SetPlayStatus() { }
        protected override void SetLoseStatus() { }

        /// <summary>
        /// Rebinds only when the device's player index differs. For example, going from -1 to 2
        /// binds index 2, going from 2 to 3 unbinds 2 and binds 3, and 2 to 2 does nothing.
        /// </summary>
        public void PlayerDeviceUpdate(APlayerDevice device)
        {
            if (Index != device.PlayerIndex)
            {
                if (Index >= 0)
                {
                    UnBind();
                }

                Index = device.PlayerIndex;

                Bind();
            }
        }
    }
}
