/*
 * Scene manager that, once the world is ready, spawns AI players for a new game or uses the saved
 * ones, initializes them, and hands them to an AiPlayerRunner. The runner gets DailyTick at each
 * day start and Update each frame after initialization. Starting regions are given out once the
 * local player's HQ exists. A player is dropped when its actor deregisters, and when none remain
 * the manager stops daily ticks and disables itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameManagerObject]
    public class AiPlayerManager : ManagerBehaviour<AiPlayerManager>, IWorldReadyListener
    {
        #region Data
        
        public AiSchedulingStrategy schedulingStrategy;
        
        #endregion
        #region State

        [SavegameSerialized] private AiPlayerRunner _runner;
        private bool _isInitialized = false;

        [SavegameSerialized] private List<AiPlayer> _aiPlayers = new List<AiPlayer>();

        private List<string> _aiPlayerNames = new List<string>();
        private List<string> _aiPlayerNameSuffixes = new List<string>();
        
        #endregion
        #region Properties

        /// <summary>
        /// One region is kept for the local player: with 5 regions and an aiCount of 8 this gives
        /// 4, and with one region or none it is 0 or less, which disables the manager.
        /// </summary>
        public int aiPlayerCount
        {
            get
            {
                return Mathf.Min(RegionManager.instance.regionCount - 1, GameParametersManager.instance.world.aiCount);
            }
        }

        /// <summary>
        /// Makes a new wrapper around the live list on each access.
        /// </summary>
        public ReadOnlyList<AiPlayer> aiPlayers => new ReadOnlyList<AiPlayer>(_aiPlayers);

        #endregion
        #region Initialization
        
        /// <summary>
        /// AI colors are a copy of the first PlayerColors asset with the local player's index
        /// removed, then shuffled. Indexing is modulo the count, so with 7 colors the eighth player
        /// reuses the first. Both pooled lists go back to the pool on either branch.
        /// </summary>
        private void SpawnPlayers(int playerCount)
        {
            var prefabs           = GameData.instance.GetAssets<AiPlayer>();
            var personalities     = GameData.instance.GetAssets<AiPlayerPersonality>();
            // Avoid colors of the local player.
            var colors = new List<Color>(GameData.instance.GetAssetsRO(typeof(PlayerColors)).Cast<PlayerColors>().First().colors);
            colors.RemoveAt(GameOptions.playerColorIndex);
            colors.Shuffle();
            
            if (prefabs.Count > 0 && personalities.Count > 0)
            {
                // Can't have more players than regions
                playerCount = Mathf.Min(playerCount, RegionManager.instance.regionCount - 1);

                for (var i = 0; i < playerCount; ++i)
                {
                    var prefab = prefabs.RandomItem();
                    var personality = personalities.RandomItem();
                    var color = colors[i % colors.Count];
                    var player = AiPlayer.Create(prefab, personality, GetRandomName(), new Vector3S(color.r, color.g, color.b), -1);
                    
                    _aiPlayers.Add(player);
                    // Each new player is told the world is ready right after it is created, before
                    // Initialize runs on it.
                    player.OnWorldBecameReady(false);
                }
            }
            else
            {
                if (prefabs.Count == 0)
                {
                    Debug.LogError($"No {typeof(AiPlayer)} prefabs found in the GDB!");
                }
                if (personalities.Count == 0)
                {
                    Debug.LogError($"No {typeof(AiPlayerPersonality)} assets found in the GDB!");
                }
            }

            ListPool<AiPlayerPersonality>.Return(personalities);
            ListPool<AiPlayer>.Return(prefabs);
        }

        /// <summary>
        /// Names must load before spawning because GetRandomName reads them. The runner is only
        /// created for a new game; on load it comes from the save. A tutorial can override the
        /// scheduling strategy. Starting regions are given out at once only for a new game whose HQ
        /// already exists; if the HQ is missing, that waits for its event.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (aiPlayerCount <= 0)
            {
                // Disabling here stops Update, and the day and deregistration events are never
                // subscribed.
                enabled = false;
                return;
            }

            if (!isLoadedFromSavegame)
            {
                InitializePlayerNames();
                SpawnPlayers(aiPlayerCount);
                _runner = new AiPlayerRunner();
            }

            foreach (var player in _aiPlayers)
            {
                player.Initialize(isLoadedFromSavegame);
            }
            AiSchedulingStrategy actualSchedulingStrategy;
            if (!TutorialManager.instance.TryGetAiSchedulingStrategyOverride(out actualSchedulingStrategy)) {
                actualSchedulingStrategy = schedulingStrategy;
            }
            _runner.Initialize(aiPlayers, actualSchedulingStrategy, isLoadedFromSavegame);

            if (!Player.localPlayer.hqBuilt)
            {
                Player.localPlayer.onHqBuilt += OnLocalPayerHqBuilt;
            }
			_isInitialized = true;
			if (!isLoadedFromSavegame && Player.localPlayer.hqBuilt)
			{
				OnLocalPayerHqBuilt(Player.localPlayer.hq.GetComponent<Headquarters>());
			}

            TimeManager.instance.onDayStart += OnDayStart;
            ActorManager.instance.actorDeregistered += OnActorDeregistered;
        }

        private void OnActorDeregistered(IActor obj)
        {
            var aiPlayer = obj as AiPlayer;
            
            if (aiPlayer == null)
            {
                return;
            }
            
            RemovePlayer(aiPlayer);
        }

        /// <summary>
        /// The runner rebuilds its scheduling state when the player was in its list. Once the last
        /// player is gone, day ticks are unsubscribed and Update stops; the deregistration handler
        /// stays subscribed until OnDestroy.
        /// </summary>
        public void RemovePlayer(AiPlayer player)
        {
            _aiPlayers.Remove(player);
            _runner.Remove(player);
            
            var placementFinder = player.GetComponent<ActorPlacementFinder>();

            if (!ReferenceEquals(placementFinder, null))
            {
                placementFinder.Stop();
            }

            if (_aiPlayers.Count == 0)
            {
                TimeManager.instance.onDayStart -= OnDayStart;
                enabled = false;
            }
        }

        private void InitializePlayerNames()
        {
            foreach (var nameList in GameData.instance.GetAssetsRO(typeof(AiPlayerNameList)))
            {
                ((AiPlayerNameList) nameList).LoadNames(_aiPlayerNames, _aiPlayerNameSuffixes);
            }
        }
        
        /// <summary>
        /// Uses the world's deterministic generator, with Next(count) in [0, count); both lists
        /// need at least one entry, or the indexing throws.
        /// </summary>
        private string GetRandomName()
        {
            var prng = World.instance.deterministicRandom;
            var name = _aiPlayerNames[prng.Next(_aiPlayerNames.Count)];
            var suffix = _aiPlayerNameSuffixes[prng.Next(_aiPlayerNameSuffixes.Count)];

            return $"{name} {suffix}";
        }
        
        /// <summary>
        /// Unsubscribes first so it runs only once. The candidate regions are all regions except
        /// the HQ region, those without a settlement, and those the tutorial rejects. The list is
        /// shuffled and players get one region each in list order; any players beyond the number of
        /// regions get none.
        /// </summary>
        private void OnLocalPayerHqBuilt(Headquarters hq)
        {
            Player.localPlayer.onHqBuilt -= OnLocalPayerHqBuilt;

            // Starting positions should be valid, non-nationalized regions, reachable
            // from the player's hq region.
            var regions = RegionManager.instance.regions.ToList();
            // Iterates backwards so RemoveAt does not shift entries that have not been visited
            // yet.
            for (var i = regions.Count - 1; i >= 0; --i)
            {
                var region = regions[i];

                if (ReferenceEquals(region, Player.localPlayer.hq.region)                       // The HQ region can't be available
                    || ReferenceEquals(region.settlement, null)                                 // No need to take a region regardless of this
                    || !TutorialManager.instance.IsValidAiPlayerRegion(region))
                {
                    regions.RemoveAt(i);
                }
            }
            
            regions.Shuffle();

            for (var i = 0; i < aiPlayers.count; ++i)
            {
                if (i >= regions.Count)
                {
                    // No more area for the AI players
                    break;
                }

                var player = aiPlayers[i];
                var region = regions[i];
                
                player.SetStartingRegion(region);
            }
        }
        
        #endregion
        #region Actor loop & lifetime

		/// <summary>
		/// Each manager instance is null-checked, since either may be gone at teardown.
		/// </summary>
		public override void OnDestroy()
		{
			if (TimeManager.instance != null)
			{
				TimeManager.instance.onDayStart -= OnDayStart;
			}
			
			if (ActorManager.instance != null)
			{
				ActorManager.instance.actorDeregistered -= OnActorDeregistered;
			}
			
			base.OnDestroy();
		}
        
        private void OnDayStart(GameDate gd)
        {
            _runner.DailyTick();
        }

        private void Update()
        {
            // _runner is not ready before OnWorldBecameReady finishes.
            if (!_isInitialized)
            {
                return;
            }
            
            _runner.Update();
        }

        #endregion
    }
}
