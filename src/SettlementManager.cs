/*
 * Owns the list of settlements and the global settlement config. CreateSettlement checks its
 * arguments and draws an actor id. It then instantiates the configured prefab through
 * SettlementBase.Create, which adds the settlement to this list, and initializes it, falling back
 * to the global config. When the world is ready late in startup, the manager builds a one-bit
 * urban-area map around each region center. It runs the initial and post-initial builds only for
 * new games, then raises initialBuildCompleted for new and loaded games alike.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
	[SavegameManagerObject(queue = 95)]
	public class SettlementManager : ManagerBehaviour<SettlementManager>, ILateWorldReadyListener
	{
		/// <summary>
		/// Config that is global for all the settlements.
		/// </summary>
		[SerializeField]
		private SettlementConfig	_config;

		/// <summary>
		/// List of all settlements.
		/// </summary>
		private List<SettlementBase>	_settlements = new List<SettlementBase>();

		/// <summary>
		/// Whether settlement production is enabled or not.
		/// </summary>
		[SavegameSerialized]
		private bool				_productionEnabled;

		/// <summary>
		/// When an initial build has occurred.
		/// </summary>
		public event Action<bool>	initialBuildCompleted;

	    /// <summary>
	    /// One bit per tile, set for tiles inside any settlement's urban radius. It is not
	    /// serialized and is rebuilt in OnLateWorldBecameReady.
	    /// </summary>
	    private NBitDataMap _urbanArea;

	    #region Debug vars

	    public bool debugDisableInitialBuild;

	    #endregion

        public SettlementConfig config { get { return _config; } }
		
		public List<SettlementBase> settlements { get { return _settlements; } }
		public int settlementCount { get { return settlements.Count; } }

		public bool productionEnabled
		{
			get			{ return _productionEnabled; }
			set			{ _productionEnabled = value; }
		}

		private bool performInitialBuild
		{
			// The initial build is skipped during the tutorial, while a scenario is being played
			// rather than edited, and in demo builds.
			get { return !TutorialManager.instance.isTutorialActive && 
			             (!ScenarioManager.instance.hasScenario || ScenarioManager.instance.isEditing) &&
			             !GameVersion.Get().demo; }
		}

		/// <summary>
		/// Creates a new settlement with the given parameters.
		/// </summary>
		public SettlementBase CreateSettlement(string settlementName, SettlementType settlementType, int population, Region region, SettlementConfig config)
		{
			if ( string.IsNullOrEmpty( settlementName ))
			{
				// An empty name throws ArgumentNullException as well as a null one.
				throw new ArgumentNullException( "settlementName");
			}

			if ( !settlementType )
			{
				throw new ArgumentNullException( "settlementType" );
			}

			if ( population <= 0 )
			{
				throw new ArgumentOutOfRangeException( "population" );
			}

			if ( !region )
			{
				throw new ArgumentNullException( "region" );
			}

			// A missing config only logs a warning; the global config is used in its place when
			// the settlement is initialized below.
			if ( config == null )
			{
				Debug.LogWarningFormat( "Could not find config that supports settlement type {0}, reverting to global", settlementType.name );
			}

			int id = ManagerBehaviour<ActorManager>.instance.GetUniqueActorId();

			// Create already adds the settlement to this manager through Add, so it is not added
			// here.
			SettlementBase settlement = SettlementBase.Create( this.config.settlementPrefab, id );
			settlement.Initialize( settlementName, settlementType, population, region, config ?? _config ); // Use global config if settlement config does not exist.

			return settlement;
		}

        public bool IsUrbanArea(int tile)
        {
            // Returns false before the map is built or when the tile's bit is not set.
            return _urbanArea?.Get(tile, 0) ?? false;
        }

		public void Add( SettlementBase settlement )
		{
			if ( !settlement )
			{
				throw new ArgumentNullException( "settlement" );
			}

			settlements.Add( settlement );
		}

		//
		// ILateWorldReadyListener Members
		//
		public void OnLateWorldBecameReady( bool isLoadedFromSavegame )
		{
			// The map is built first, for loaded games as well, before any initial build runs.
			InitializeUrbanAreaBitmap();

			if ( !isLoadedFromSavegame )
			{
				PerformInitialBuild();
			}
			
			// For new games this fires after the post-initial build; for loaded games it fires at
			// once.
			initialBuildCompleted?.Invoke( isLoadedFromSavegame );
		}

        private void InitializeUrbanAreaBitmap()
        {
            var road = ConnectivityNetworks.Road.realityLayer;
            _urbanArea = new NBitDataMap(1);
            foreach (var settlement in _settlements)
            {
                var center = Tile.GetCoordinates(settlement.region.center);
                var radius = settlement.config.urbanArea.urbanAreaRadius;
                // Scans a square of (2r+1)² tiles and keeps those whose squared distance is
                // strictly below r². For example, radius 3 keeps tiles with a squared distance of
                // up to 8.
                var sqrRadius = radius * radius;
                for (int i = -1 * radius; i <= radius; i++)
                {
                    for (int j = -1 * radius; j <= radius; j++)
                    {
                        var index = Tile.GetIndex( center.x + i, center.y + j );
                        // Each index is checked with Tile.IsValid before it is marked.
                        if (Tile.IsValid(index) && Tile.DistanceSq(index, settlement.region.center) < sqrRadius)
                        {
                            _urbanArea.Set( index, 0, true);

                            // Have to set connectivity layers for the segment position shenanigans to work
                            try
                            {
                                // Exceptions are caught and logged per tile, so one failing tile
                                // doesn't stop the rest of the map from being filled.
                                road.UpdateTile( index ); 
                            }
                            catch (Exception e)
                            {
                                Debug.LogError( $"Exception thrown while updating tile in urban area init! Tile: {index}." );
                                Debug.LogException( e );
                            }
                        }
                    }
                }
            }
        }

        //
		// Private members:
		//
		private void PerformInitialBuild()
		{
			var stopwatch = new Stopwatch();

            debugDisableInitialBuild = false;
			if ( performInitialBuild && !debugDisableInitialBuild )
			{
				stopwatch.Start();
				foreach ( var settlement in settlements )
				{
					settlement.PerformInitialBuild();
				}
				stopwatch.Stop();

				Debug.Log( string.Format( "Initial build of settlements took {0:0.000} seconds.", stopwatch.Elapsed.TotalSeconds ) );
			}

			// The post-initial build runs for every settlement even when the initial build was
			// skipped. Restarting the stopwatch makes the second timing exclude the first.
			stopwatch.Restart();
			foreach ( var settlement in settlements )
			{
				settlement.PerformPostInitialBuild();
			}
			stopwatch.Stop();

			Debug.Log( string.Format( "Post initial build took {0:0.000} seconds.", stopwatch.Elapsed.TotalSeconds ) );
		}
    }
}
