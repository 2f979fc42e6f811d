/*
 * Shows a colored background panel for groups of player states. When the matching group changes,
 * SetState builds one path: fade out if a group was showing, switch panels, then fade in if a new
 * group matched. A model flag for the new-ball ring overrides other states; while it is set,
 * incoming states are only remembered, and the last one is restored when the flag clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Settings;
using org.ElvoMex.Tools;
using RocketGame;
using RocketGame.Game;
using SolreTec;
using SolreTec.Common.Game.Common.Animation;
using SolreTec.Common.Tools.Indexing;
using UnityEngine;
using UnityEngine.UI;

namespace RocketFootball.UI.Player
{
    public class FootballPlayerFilling : AIndexedBinder, IPlayerStateSubscriber
    {
        /// <summary>
        /// An item opens for any state listed in types, and its panel is tinted with color when
        /// opened.
        /// </summary>
        [Serializable]
        private class FootballPlayerStatusFillingData
        {
            public List<EPilotPlayerStateType> types;
            public GameObject panel;
            public Image image;
            public Color color;

            public void Open()
            {
                panel.SetActive(true);
                image.color = color;
            }
            
            public void Close()
            {
                panel.SetActive(false);
            }
        }
        
        [SerializeField] private List<FootballPlayerStatusFillingData> items;
        
        public AnimationCurve openAnim;
        public AnimationCurve closeAnim;
        public float timeAnim;
        
        public CanvasGroup alpha;

        /// <summary>
        /// Compared by reference against the matched item's list. The initial empty list matches no
        /// item, so the first SetState call always runs the path.
        /// </summary>
        private List<EPilotPlayerStateType> _currentTypes = new List<EPilotPlayerStateType>();
        /// <summary>
        /// Last state other than NewBall that was passed in, restored when the ball ring hides.
        /// </summary>
        private EPilotPlayerStateType _cachedType;
        private bool _needShowBall;
        public void SetState(EPilotPlayerStateType panelType)
        {
            // Other states are remembered, but while the ball ring is shown they do not change the
            // panel.
            if(panelType != EPilotPlayerStateType.NewBall)
            {
                _cachedType = panelType;
                if (_needShowBall)
                {
                    return;
                }
            }
            
            // The first item whose types contain the state decides the group, and newTypes is null
            // when none matches.
            var item = items.FirstOrDefault(t=>t.types.Contains(panelType));
            var newTypes = item?.types;
            
            // States that share one item's list skip the transition entirely, so no fade plays
            // between them.
            if (_currentTypes == newTypes)
            {
                return;
            }
            
            // With no matching item, the panels are closed and alpha stays at the end value of
            // closeAnim.
            Path = CPath.Create();
            if (_currentTypes != null)
            {
                AnimClose();
            }
            
            Path.Action(() =>
            {
                OpenPanel(panelType);
            });
            
            if (newTypes != null)
            {
                AnimOpen();
            }

            _currentTypes = newTypes;
        }

        /// <summary>
        /// Closes every panel and then opens every item that lists the state. Items that overlap
        /// open together, and each tints its own image.
        /// </summary>
        private void OpenPanel(EPilotPlayerStateType panelType)
        {
            foreach (var item in items)
            {
                item.Close();
            }
            
            foreach (var item in items) 
            {
                if (item.types.Contains(panelType))
                {
                    item.Open();
                }
            }
        }

        private void AnimOpen()
        {
            Path.EasingLinear(timeAnim, 0, 1, f=>
            {
                SetAlpha(openAnim.Evaluate(f));
            });
        }
        
        private void AnimClose()
        {
            Path.EasingLinear(timeAnim, 0, 1, f=>
            {
                SetAlpha(closeAnim.Evaluate(f));
            });
        }


        private void SetAlpha(float value)
        {
            alpha.alpha = value;
        }


        protected override void Bind()
        {
            Model.EventManager.Bind<bool>(CommonUtils.Field(Index, "NewBallRingShow").OnChanged(), OnNewBallShowChanged);
        }

        protected override void Unbind()
        {
            Model.EventManager.UnBind<bool>(CommonUtils.Field(Index, "NewBallRingShow").OnChanged(), OnNewBallShowChanged);
        }


        /// <summary>
        /// The flag is stored before calling SetState, so NewBall gets through while it is set, and
        /// the restore call is not blocked after it clears.
        /// </summary>
        public void OnNewBallShowChanged(bool value)
        {
            _needShowBall = value;
            
            if (_needShowBall)
            {
                SetState(EPilotPlayerStateType.NewBall);
                return;
            }

            SetState(_cachedType);
        }
        
    }
}
