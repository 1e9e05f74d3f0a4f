/*
 * Abstract base for a settlement actor. It holds the savegame-serialized name, type, population,
 * tier, region, config and dead flag, and leaves initialization, loan terms, the initial build and
 * placement-context creation to subclasses. Create is the savegame entity constructor: it picks an
 * id, instantiates the prefab, records the prefab and id through Construct, then registers the
 * instance with the settlement and actor managers. Kill calls Kill on the IKillable components
 * found in each building, but it does not set the dead flag; that is set through isDead.
 * Urban-area membership is measured from the region's regional building.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityObject]
	public abstract class SettlementBase : Actor, IKillable
	{
		/// <summary>
		/// The config used to initialize this settlement.
		/// </summary>
		[SavegameSerialized(isGameDataEntity = true)]
		protected SettlementConfig	_config;

		/// <summary>
		/// Name of the settlement.
		/// </summary>
		[SavegameSerialized]
		protected string			_settlementName;

		/// <summary>
		/// Settlement type definition.
		/// </summary>
		[SavegameSerialized(isGameDataEntity = true)]
		protected SettlementType		_type;

		[SavegameSerialized]
		protected int				_population;
		

		/// <summary>
		/// If the settlement is dead.
		/// </summary>
		[SavegameSerialized]
		protected bool				_isDead;

		[SavegameSerialized]
		protected Region			_region;
		[SavegameSerialized]
		protected SettlementTier	_tier;

		/// <summary>
		/// Not serialized; it is built on the first read of placementContext, so
		/// CreatePlacementContext runs again for a loaded settlement.
		/// </summary>
		private PlacementContext	_placementContext;

		public abstract void Initialize( string settlementName, SettlementType type, int population, Region region, SettlementConfig config );
		public abstract float GetLoanAmount( IActor actor );

		/// <summary>
		/// Returns the APR that is expected for a loan in this settlement.
		/// </summary>
		public abstract float GetLoanApr( IActor actor, int duration );

		public abstract int GetLoanDuration( IActor actor );

		/// <summary>
		/// Builds up the Settlement initially
		/// </summary>
		public abstract void PerformInitialBuild();

		public abstract void PerformPostInitialBuild();

		protected abstract PlacementContext CreatePlacementContext();

		//
		// Properties:
		//

		public virtual string settlementName { get { return _settlementName; } }

		public virtual SettlementTier tier { get { return _tier; } set { _tier = value; } }

		public virtual SettlementType type { get { return _type; } }
		public virtual SettlementConfig config { get { return _config; } }

		public virtual int population { get { return _population; } set { _population = value; }}

        public virtual Region region { get { return _region; }}

		/// <summary>
		/// The cast holds because InitializeBuildingCollection below returns a
		/// SettlementBuildingCollection.
		/// </summary>
		public SettlementBuildingCollection buildings { get { return (SettlementBuildingCollection) _buildings; } }

		public virtual SettlementAdvancement advancement { get; protected set; }

		public virtual ActorBuildingQueue buildingQueue { get; protected set; }

		public virtual ISettlementUrbanPlanner urbanPlanner { get; protected set; }	

		public virtual ISettlementGrowth growth { get; protected set; }

		public virtual ISettlementNeedsFulfiller needsFulfiller { get; protected set; }

		public virtual SettlementProductStatistics productStatistics { get; protected set; }

		public virtual ISettlementContractsManager contracts { get; protected set; }
		public PlacementContext placementContext
		{
			get
			{
				if (_placementContext == null)
				{
					_placementContext = CreatePlacementContext();
				}

				return _placementContext;
			}
		}

		protected SettlementBase()
		{
		}

		[SavegameEntityConstructor]
		public static SettlementBase Create( SettlementBase prefab, int id = -1 )
		{
			// A negative id, the default -1, draws a fresh id from the actor manager; any other
			// value is kept. For example, Create(prefab) gets a new id and Create(prefab, 17)
			// keeps 17, which is how CreateSettlement passes the id it has already drawn.
			id = id < 0 ? ManagerBehaviour<ActorManager>.instance.GetUniqueActorId() : id;

			var settlement = Instantiate( prefab );
			// Construct sets the id before the managers see the instance, so the id is in place
			// when RegisterActor runs.
			settlement.Construct( prefab, id );

			ManagerBehaviour<SettlementManager>.instance.Add( settlement );
			ManagerBehaviour<ActorManager>.instance.RegisterActor( settlement );

			return settlement;
		}


		protected override IActorBuildingCollection InitializeBuildingCollection()
		{
			return new SettlementBuildingCollection();
		}

		protected virtual void Construct( SettlementBase prefab, int id )
		{
			this.id = id;
			// Stores the prefab identifier and the id in the same order as Create's parameters.
			_constructorParameters = new object[] { SavegamePrefabIdentifier.Create<SettlementBase>( prefab ), id };
		}

		public virtual float GetDemandMultiplier()
		{
			// A dead settlement contributes no demand: the multiplier is 0, otherwise 1.
			return (isDead ? 0 : 1);
		}

		#region IKillable Members

		/// <summary>
		/// Death state of the Settlement.
		/// </summary>
		public bool isDead {get { return _isDead; } set { _isDead = value; }}

		/// <summary>
		/// Kills the Settlement.
		/// </summary>
		public override void Kill()
		{
			// One pooled list is refilled for each building and returned to the pool once, after
			// the loop.
			var killables = ListPool<IKillable>.Get();
			foreach ( var building in buildings )
			{
				// All killable components in gameObject
				killables.Clear();
				building.GetComponentsInChildren( killables );
				foreach ( var killable in killables)
				{
					killable.Kill();
				}
			}
			ListPool<IKillable>.Return( killables );
		}

		public void Resurrect()
		{
		}

		#endregion

		public bool IsWithinUrbanArea( int tile )
		{
			var townCenter = region.regionalBuilding;
			int maxRange = config.urbanArea.urbanAreaRadius;

			// The distance is rounded up before the comparison. For example, 4.2 tiles counts as
			// 5, so it is inside with radius 5 and outside with radius 4.
			return Mathf.CeilToInt( Tile.Distance( tile, townCenter.tile )) <= maxRange;
		}

	}
}
