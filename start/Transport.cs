using ProjectAutomata;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// Carrying goods: the parts of the content's vehicles, networks and logistic buildings that have no content model, put on their
	/// prefabs once the base content is read: a truck's lock override (its mover reads it) and the anchor of its load, the couplings
	/// of trains and wagons, the networks' one-way rules, and where a building dispatches vehicles, its transport manager, a
	/// harvester's deliveries to its hub and the requirement that shows its transport errors; and the terraforming menu's ore deposit.
	/// </summary>
	public static class Transport
	{
		public static void Register()
		{
			foreach (Vehicle vehicle in GameData.instance.GetAssets<Vehicle>())
			{
				if (vehicle.GetComponent<TruckMover>() && !vehicle.GetComponent<VehicleLockOverride>())
					vehicle.gameObject.AddComponent<VehicleLockOverride>();
				if (vehicle is TrainVehicle train && !train.anchor)
					Anchor(train.anchor = Child("Anchor", vehicle.gameObject).transform, -0.5f);
				VehicleProductVisualization load = vehicle.GetComponent<VehicleProductVisualization>();
				if (load && !load.productAnchor)
					load.productAnchor = Child("ProductAnchor", vehicle.gameObject).transform;
			}
			foreach (TrainWagon wagon in GameData.instance.GetAssets<TrainWagon>())
				if (!wagon.anchorFront)
				{
					Anchor(wagon.anchorFront = Child("AnchorFront", wagon.gameObject).transform, 0.5f);
					Anchor(wagon.anchorBack = Child("AnchorBack", wagon.gameObject).transform, -0.5f);
				}
			// The one-way rules of each network's tiles, which the movers and their lock overrides read.
			foreach (ConnectivityNetwork network in GameData.instance.GetAssets<ConnectivityNetwork>())
				if (!network.realityLayer.GetComponent<OneWayTraversabilityModule>())
					network.realityLayer.gameObject.AddComponent<OneWayTraversabilityModule>();
			// The terraforming menu's ore deposit: the player buys an ore node on a tile, as the ore that the world placed lies elsewhere in each new world.
			GameData.instance.RegisterObject(Asset<TerraformingAction>("placeore", a => { a.name = "Ore deposit"; a.type = TerraformingAction.Type.ENABLE_RESOURCE_CREATION; a.node = GameData.instance.GetAsset<ResourceNode>("ore"); a.uiOrder = 2; }));
			// Harbours and airports are a warehouse's modules (placed in its range, sharing its storage): each sends the warehouse's
			// goods with its own fleet on its network (water, air), as the source that the warehouse's destination slot chooses.
			foreach (string name in new[] { "harbour", "airport" })
			{
				Building port = GameData.instance.GetAsset<Building>(name);
				if (!port.GetComponent<ManualDestinationSource>())
				{
					port.gameObject.AddComponent<LogisticNetworkModule>();
					port.gameObject.AddComponent<ModuleSharedProductStorage>();
					GameScene.Set(port.gameObject.AddComponent<ManualDestinationSource>(), "_fleet", port.GetComponent<JITVehicleFleet>());
				}
			}
			// A harbour stands on the coast: the tile at its water connection is water (its other tile, free land).
			Building harbour = GameData.instance.GetAsset<Building>("harbour");
			harbour.topology.affectedTiles = new[] { new BuildingTopologyEntry { offset = Vector2Int.zero }, new BuildingTopologyEntry { offset = new Vector2Int(0, -1), tags = new[] { "Water" } } };
			Building airport = GameData.instance.GetAsset<Building>("airport");
			if (!airport.GetComponent<AirTransportJobVehicleDispatcher>())
			{
				airport.GetComponent<Airfield>().originPosition = Child("Runway", airport.gameObject).transform;
				airport.gameObject.AddComponent<AirTransportJobVehicleDispatcher>().fleet = airport.GetComponent<JITVehicleFleet>();
			}
			TransportErrorType noRoute = GameData.instance.GetAsset<TransportErrorType>("noroute-error");
			foreach (Building building in GameData.instance.GetAssets<Building>())
			{
				if (!building.GetComponent<VehicleDispatcher>())
					continue;
				if (!building.GetComponent<BuildingTransportManager>())
					building.gameObject.AddComponent<BuildingTransportManager>();
				// A harvester's trucks carry its harvest to its hub.
				if (building.GetComponent<Harvester>() && !building.GetComponent<HarvesterTransportManagerUser>())
					building.gameObject.AddComponent<HarvesterTransportManagerUser>().pathingError = noRoute;
				// Where the building checks its requirements, its transport errors are one of them (shown, the building keeps working).
				if (building.GetComponent<BuildingRequirementController>() && !building.GetComponent<BuildingRequirementTransportError>())
					building.gameObject.AddComponent<BuildingRequirementTransportError>().causesBuildingDeactivation = false;
			}
		}

		// Where a wagon couples, along the vehicle's length (the blank art has no anchors of its own).
		static void Anchor(Transform anchor, float z) => anchor.localPosition = new Vector3(0f, 0f, z);

		/// <summary>The managers that pool transport requests and dispatch tickets, the water and air networks, and the mode that places a bought resource node.</summary>
		public static void Setup(GameObject managers)
		{
			Child(nameof(BuildResourceNodeBuildMode), managers).AddComponent<BuildResourceNodeBuildMode>().resourcesToFade = new System.Collections.Generic.List<ResourceNode>();
			foreach (System.Type manager in new[] { typeof(TransportRequestManager), typeof(VehicleDispatchTicketManager) })
				Child(manager.Name, managers).AddComponent(manager);
			// The boats' water and the planes' air, the networks beside the road and rail.
			Child(nameof(WaterNetworkManager), managers).AddComponent<WaterNetworkManager>().networkName = "Water";
			Child(nameof(AirNetworkManager), managers).AddComponent<AirNetworkManager>().networkName = "Air";
		}
	}
}
