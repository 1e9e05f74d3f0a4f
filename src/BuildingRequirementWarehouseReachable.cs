/*
 * Decides whether a recipe building can reach its warehouse by road; path and distributor state
 * are refreshed on a random interval and read by IsRequirementMet.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	/// <summary>
	/// Presents a check to see if the warehouse is reachable by the recipe user building.
	/// </summary>
	public class BuildingRequirementWarehouseReachable : BuildingRequirement, ICustomUpdateble
	{
		private RecipeWarehouseClient _client;
		private BuildingLogistics _logistics;
		private bool _hasDistributor;
		private bool _hasPathToWarehouse;
		
		[FormerlySerializedAs("updateInterval")]
		public RandomAwait localCheckInterval = new RandomAwait {intervalMin = 3f, intervalMax = 5f};

		protected override void Awake()
		{
			base.Awake();

			_client = GetComponent<RecipeWarehouseClient>();
			_logistics = GetComponent<BuildingLogistics>();
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			CustomUpdateManager.instance.Register(this);
		}
		
		public void CustomUpdate()
		{
			if (!localCheckInterval.Tick(Time.unscaledDeltaTime)) return;

			_hasDistributor = _client.HasDistributorForRecipeResult();
			// The path is re-evaluated only while no distributor exists; otherwise the previous
			// value stays but is not read, because IsRequirementMet returns early on
			// _hasDistributor.
			if (!_hasDistributor)
			{
				_hasPathToWarehouse = _client.warehouse == null || _client.transport.IsFindingPathOrItWasFoundAlready(_client.warehouse.logistics, ConnectivityNetworks.Road);
			}
		}

		public override bool IsRequirementMet()
		{
			// Met without needing a path when the client is disabled, AUTO_WH is off, a
			// distributor exists, or no warehouse is set.
			if (!_client.enabled) return true;
			if ((_logistics.options & LogisticsUserOptions.AUTO_WH) == 0) return true;
			if (_hasDistributor) return true;
			if (!_client.warehouse) return true;
			return _hasPathToWarehouse;
		}
	}
}
