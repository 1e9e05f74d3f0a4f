/*
 * Holds the AI players and a scheduling state. DailyTick asks the strategy for at most one player
 * to take a turn, and Update ticks every player each frame. Only the scheduling state is saved;
 * the player list is rebuilt by Initialize.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
    public class AiPlayerRunner
	{
	    public static bool debugAI = false;

        #region State

        [SavegameSerialized] private AiSchedulingStrategyState _schedulingState;

        private List<AiPlayer> _players = new List<AiPlayer>();

        #endregion
        #region Properties

        public ReadOnlyList<AiPlayer> players => new ReadOnlyList<AiPlayer>(_players);

        public AiSchedulingStrategy schedulingStrategy { get; private set; }

        #endregion
        #region Initialization

        /// <summary>
        /// Copies the list. On load the saved _schedulingState is kept, so a new one is created
        /// only for a new game.
        /// </summary>
        public void Initialize(ReadOnlyList<AiPlayer> players, AiSchedulingStrategy schedulingStrategy, bool isLoadedFromSavegame)
        {
            _players = new List<AiPlayer>(players);
            this.schedulingStrategy = schedulingStrategy;
            
            if (isLoadedFromSavegame)
            {
                return;
            }

            InitializeState();
        }

        private void InitializeState()
        {
            _schedulingState = schedulingStrategy.CreateEmptyState();
            _schedulingState.Initialize(players, schedulingStrategy);
        }

        #endregion
        #region Event handlers
        
        public void DailyTick()
        {
            if (schedulingStrategy.TryGetActingPlayer(players, _schedulingState, out var player))
            {
                player.TakeTurn();
            }
        }

        public void Update()
        {
            foreach (var player in _players)
            {
                player.Tick();
            }
        }

        /// <summary>
        /// The scheduling state is rebuilt from scratch, but only when the player was actually in
        /// the list.
        /// </summary>
        public void Remove(AiPlayer player)
        {
            if (_players.Remove(player))
            {
                InitializeState();
            }
        }

        #endregion
    }
}
