using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// Carrying goods: the parts of the content's vehicles, networks and logistic buildings that have no content model, put on their
	/// prefabs once the base content is read: a truck's lock override (its mover reads it) and the anchor of its load, the couplings
	/// of trains and wagons, the networks' one-way rules, and where a building dispatches vehicles, its transport manager, a
	/// harvester's deliveries to its hub and the requirement that shows its transport errors; harbours and airports as warehouse
	/// modules; the build mode's rotate key; the terraforming menu's ore deposit; and the script's `coast` verb.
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
			harbour.topology.affectedTiles = new[] { new BuildingTopologyEntry { offset = Vector2Int.zero, tags = new string[0] }, new BuildingTopologyEntry { offset = new Vector2Int(0, -1), tags = new[] { "Water" } } };
			Building airport = GameData.instance.GetAsset<Building>("airport");
			if (!airport.GetComponent<AirTransportJobVehicleDispatcher>())
			{
				airport.GetComponent<Airfield>().originPosition = Child("Runway", airport.gameObject).transform;
				airport.gameObject.AddComponent<AirTransportJobVehicleDispatcher>().fleet = airport.GetComponent<JITVehicleFleet>();
			}
			// The build mode's R, that turns the building being placed (a module keeps the turn, a harbour must face the water).
			GameData.instance.RegisterObject(rotate = Asset<InputButton>("RotateBuilding", b => { b.displayName = "Rotate"; b.keys = new[] { new Key { keyCode = KeyCode.R } }; }));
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
				ShowErrors(building.gameObject);
			}
		}

		/// <summary>
		/// A building's transport errors are one of its requirements (shown, the building keeps working); the requirement brings
		/// the controller that checks them where the content has none, with the content's alert icon.
		/// </summary>
		internal static void ShowErrors(GameObject building)
		{
			if (!building.GetComponent<BuildingRequirementTransportError>())
				building.AddComponent<BuildingRequirementTransportError>().causesBuildingDeactivation = false;
			BuildingRequirementController requirements = building.GetComponent<BuildingRequirementController>();
			if (!requirements.alertIconPrefab)
				requirements.alertIconPrefab = Data<BuildingRequirementAlertIcon>("AlertIcon");
		}

		static InputButton rotate;

		/// <summary>
		/// The script's `coast N ALONG INLAND`, the player's eye on the map: the tile ALONG tiles along and INLAND tiles in from the
		/// shore at the Nth place on the map's first coastline where the shore is free flat land 3 tiles along and 8 in (the places 8
		/// tiles apart at least); the shore is the first land from the map's edge, the tile before it water. Where the tile is off the
		/// screen or at another place than the last, the camera looks at it, and the pointer is right on the next `coast` to it after a frame.
		/// Past the map's last place it warns and gives no tile.
		/// </summary>
		public static (int x, int y)? Coast(int n, int along, int inland)
		{
			Direction edge = WGCoastline.generatedCoastlines[0];
			bool row = edge == Direction.West || edge == Direction.East, fromEnd = edge == Direction.East || edge == Direction.North;
			int At(int a, int d) => row ? Tile.GetIndex(fromEnd ? World.Size - 1 - d : d, a) : Tile.GetIndex(a, fromEnd ? World.Size - 1 - d : d);
			int Shore(int a)
			{
				int d = 0;
				while (d < World.Size / 2 && World.Water.IsWater(At(a, d)))
					d++;
				return d;
			}
			if (places == null || placesWorld != World.instance)
			{
				placesWorld = World.instance;
				lookedAt = -1;
				places = new List<int>();
				for (int a = 16; a < World.Size - 19; a++)
					if ((places.Count == 0 || a >= places[^1] + 8) && Shore(a) > 0 && Enumerable.Range(a, 3).All(s => Shore(s) == Shore(a) && Enumerable.Range(Shore(a), 8).All(d => !World.Block.IsBlocked(At(s, d), BlockReason.CantBuild))))
						places.Add(a);
			}
			if (n >= places.Count)
			{
				Debug.LogWarning($"coast: no place {n} on the map's coast, which has {places.Count}");
				return null;
			}
			int tile = At(places[n] + along, Shore(places[n] + along) + inland);
			Tile.GetCoordinates(tile, out int x, out int y);
			Debug.Log($"coast {n} {along} {inland}: tile {x} {y} ({edge} coast)");
			// Off the screen, the camera goes there first (as the player scrolls to it): the pointer is right from the next frame on.
			Vector3 screen = Camera.main.WorldToScreenPoint(Tile.GetPositionTileCenter(tile));
			if (n != lookedAt || screen.z <= 0f || screen.x < 0f || screen.y < 0f || screen.x > Screen.width || screen.y > Screen.height)
				CameraManager.instance.LookAt(tile);
			lookedAt = n;
			return (x, y);
		}

		static List<int> places;
		static World placesWorld;
		static int lookedAt = -1;

		// Where a wagon couples, along the vehicle's length (the blank art has no anchors of its own).
		static void Anchor(Transform anchor, float z) => anchor.localPosition = new Vector3(0f, 0f, z);

		/// <summary>The managers that pool transport requests and dispatch tickets, the water and air networks, and the mode that places a bought resource node.</summary>
		public static void Setup(GameObject managers)
		{
			GameScene.Set(managers.GetComponentInChildren<BuildBuildingMode>(true), "_rotateButton", rotate);
			Child(nameof(BuildResourceNodeBuildMode), managers).AddComponent<BuildResourceNodeBuildMode>().resourcesToFade = new System.Collections.Generic.List<ResourceNode>();
			foreach (System.Type manager in new[] { typeof(TransportRequestManager), typeof(VehicleDispatchTicketManager) })
				Child(manager.Name, managers).AddComponent(manager);
			// The boats' water and the planes' air, the networks beside the road and rail.
			Child(nameof(WaterNetworkManager), managers).AddComponent<WaterNetworkManager>().networkName = "Water";
			Child(nameof(AirNetworkManager), managers).AddComponent<AirNetworkManager>().networkName = "Air";
		}
	}
}
