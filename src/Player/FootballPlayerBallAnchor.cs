/*
 * Publishes this object's transform in the model under a per-player key each time Index is
 * assigned.
 */
using System;
using org.ElvoMex.Core.Path;
using org.ElvoMex.Core.Settings;
using RocketFootball.Data;
using RocketFootball.Game.GameField;
using RocketGame;
using SolreTec.Common.Game;
using SolreTec.Common.Internal.Middleware;
using SolreTec.Common.Tools.Indexing;
using UnityEngine;

namespace RocketFootball.UI.Player
{
    public class FootballPlayerBallAnchor : MonoBehaviour, IIndexed
    {
        private int _index;

        public int Index
        {
            get => _index;
            set
            {
                _index = value;
                
                // With index 2 the key is "P2BallAnchor", and assigning the same index again
                // overwrites the entry.
                Model.Set(string.Format("P{0}BallAnchor", _index), transform);
            } 
        }
    }
}
