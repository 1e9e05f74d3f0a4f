/*
 * Represents the state actor. It holds the state building, the trading handlers that buy products,
 * and the sales records. Create reuses the State already in the scene rather than making one, then
 * assigns an id and registers it; CreateBuilding calls Create lazily. Each registered trading
 * handler reports sales with today's date, recording amounts in _sales and prices in
 * _salesFigures. A month-end handler prunes _sales.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[SavegameEntityObject]
	public class State : Actor, IGameSpeedOverride
	{
		/// <summary>
		/// Set by Create and shared by the static helpers.
		/// </summary>
		public static State instance;

		[SavegameSerialized]
		private Building _stateBuilding;

		[FormerlySerializedAs("_pathfinder")]
		public StatePathfinder pathfinder;

		public Stat soldToStateStat;

		[GameDataObjectProperty(typeof(BuildingPanelModule))]
		public BuildingPanelModule destinationsModule;

		private List<StateTradingHandler> _tradingHandlers = new List<StateTradingHandler>(0);

		[SavegameSerialized]
		private ProductInfoCollection _sales = new ProductInfoCollection();

		[SavegameSerialized]
		private ProductInfoCollection _salesFigures = new ProductInfoCollection();

		[SavegameSerialized]
		private List<int> _stateConnections = new List<int>();

		public Building stateBuilding => _stateBuilding;

		public ReadOnlyList<StateTradingHandler> tradingHandlers => new ReadOnlyList<StateTradingHandler>(_tradingHandlers);

		public ReadOnlyList<int> stateConnections => new ReadOnlyList<int>(_stateConnections);

		[SavegameEntityConstructor]
		public static State Create(int id = -1)
		{
			// A negative id asks the actor manager for a new unique id; otherwise the given id is
			// reused.
			id = ((id >= 0) ? id : ManagerBehaviour<ActorManager>.instance.GetUniqueActorId());
			// Requires a State component to be present in the scene already.
			instance = UnityEngine.Object.FindObjectOfType<State>();
			instance.id = id;
			// The id is recorded as the constructor argument, matching the
			// SavegameEntityConstructor attribute above.
			instance._constructorParameters = new object[1] { id };
			ManagerBehaviour<ActorManager>.instance.RegisterActor(instance);
			return instance;
		}

		public static Building CreateBuilding(Building prefab)
		{
			if (ReferenceEquals(instance, null))
			{
				Create();
			}
			// Placed at tile coordinates 0, 0 facing north and owned by the state.
			Building building = Building.Create(prefab, 0, 0, Direction.North, instance);
			building.GetComponent<IProductSeller>().InitializeSoldProducts();
			instance._stateBuilding = building;
			return building;
		}

		public void RegisterStateTradingHandler(StateTradingHandler tradingHandler)
		{
			_tradingHandlers.Add(tradingHandler);
			// This subscription feeds every sale from the handler into the sales records.
			tradingHandler.onProductSoldToState += OnProductSoldToState;
		}

		public StateTradingHandler GetClosestStateTradingHandler(int tile)
		{
			return GetClosestStateTradingHandler(Tile.GetPosition(tile));
		}

		public StateTradingHandler GetClosestStateTradingHandler(Vector3 position)
		{
			if (_tradingHandlers == null || _tradingHandlers.Count == 0)
			{
				return null;
			}
			// Sorts all handlers by distance and returns the nearest. Because OrderBy is stable,
			// ties keep registration order.
			return _tradingHandlers.OrderBy((StateTradingHandler tradingHandler) => Vector3.Distance(tradingHandler.transform.position, position)).FirstOrDefault();
		}

		public int GetSoldCount(ProductDefinition product, GamePeriod period)
		{
			// Counts sales in the window from today minus period up to today.
			return _sales.GetProductInfo(product, ManagerBehaviour<TimeManager>.instance.today - period, ManagerBehaviour<TimeManager>.instance.today);
		}

		public int GetSoldCount(ProductDefinition product, GameDate from, GameDate to)
		{
			return _sales.GetProductInfo(product, from, to);
		}

		public int GetSalesFigures(ProductDefinition product, GameDate from, GameDate to)
		{
			return _salesFigures.GetProductInfo(product, from, to);
		}

		public void AddStateConnection(int tile)
		{
			_stateConnections.Add(tile);
		}

		public void OpenContextUI()
		{
			if (_tradingHandlers.Count > 0)
			{
				BuildingPanelHelper.OpenBuildingPanel(_tradingHandlers[0].building);
			}
		}

		public override bool CanDemolishNetwork(IActor actor, ConnectivityNetwork network, int tile)
		{
			// Only the local player may demolish, never on a connection endpoint, and only with a
			// full permit for the tile.
			return ReferenceEquals(actor, Player.localPlayer) && !pathfinder.IsImportantTile(tile) && ManagerBehaviour<PermitManager>.instance.OwnsPermitForTile(actor, tile, ManagerBehaviour<PermitManager>.instance.fullPermit);
		}

		protected override void OnDestroy()
		{
			if ((bool)ManagerBehaviour<TimeManager>.instance)
			{
				ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
			}
			base.OnDestroy();
		}

		private void OnMonthEnd(GameDate gd)
		{
			// Removes _sales entries dated between two months ago and one month ago. _salesFigures
			// is not touched here, so GetSalesFigures can reach further back.
			GameDate oneMonthAgo = ManagerBehaviour<TimeManager>.instance.today - GamePeriod.month;
			GameDate twoMonthsAgo = oneMonthAgo - GamePeriod.month;
			_sales.Remove(twoMonthsAgo, oneMonthAgo);
		}

		private void OnProductSoldToState(ProductDefinition product, int amount, float price)
		{
			_sales.Add(product, amount, ManagerBehaviour<TimeManager>.instance.today);
			// The price is truncated to an int before it is stored.
			_salesFigures.Add(product, (int)price, ManagerBehaviour<TimeManager>.instance.today);
			// Each sale sets the stat to 1.
			soldToStateStat.SetValue(1f, true, true);
		}

		public bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel)
		{
			// The state never changes game speed. It echoes the current level and reports no
			// override.
			speedLevel = currentSpeedLevel;
			return false;
		}

		public override void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			base.OnWorldBecameReady(isLoadedFromSavegame);
			// Paired with the unsubscribe in OnDestroy.
			ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
		}

		public override void AfterSavegameLoad()
		{
			// Only _sales gets post-load handling.
			_sales.AfterSavegameLoad();
		}
	}
}
