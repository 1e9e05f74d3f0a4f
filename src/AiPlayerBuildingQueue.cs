/*
 * Turns AI-player build orders into requests on the base building queue, building a
 * PlacementContext for each kind of building (HQ, warehouse, truck depot, gatherer, producer,
 * module). Each context picks the zone, the placement area and the road connection target. On
 * success, the wrapped callbacks register the new building with its RegionZone before calling the
 * caller's callback, which runs for every outcome. The region-based overloads pick the industrial
 * or rural zone and throw InvalidOperationException when the player's zones for that region are
 * not ready. ValidateRequest rechecks zoned requests against the zone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

public class AiPlayerBuildingQueue : ActorBuildingQueue
{
	[GameDataObjectProperty(typeof(Building))]
	public Building hq;

	[GameDataObjectProperty(typeof(Building))]
	public Building warehouse;

	[GameDataObjectProperty(typeof(Building))]
	public Building truckDepot;

	[SerializeField]
	[HideInInspector]
	[GameDataObjectProperty(typeof(Building))]
	private Building _gatherer;

	[SerializeField]
	[HideInInspector]
	[GameDataObjectProperty(typeof(Building))]
	private Building _producer;

	[SerializeField]
	[HideInInspector]
	private ModuleOwner _moduleOwner;

	/// <summary>
	/// A hard cast, so it throws InvalidCastException if the owning actor is not an AiPlayer.
	/// </summary>
	private AiPlayer player => (AiPlayer)(object)actor;
	/// <summary>
	/// Requests without a zone, such as the HQ, always pass; zoned ones must still satisfy
	/// zone.CanBuild for the prefab, the warehouse and the hub's module owner when a hub is set.
	/// </summary>
	protected override bool ValidateRequest(ActorBuildingQueue.BuildingRequest request)
	{
		PlacementContext context = request.context;
		if (context.zone != null)
		{
			RegionZone zone = context.zone;
			Building prefab = request.prefab;
			Warehouse warehouse = context.warehouse;
			Building hub = context.hub;
			return zone.CanBuild(prefab, warehouse, (hub != null) ? hub.moduleOwner : null);
		}
		return true;
	}

	public void BuildHq(Region region, BuildingQueueRequestHandledDelegate callback = null)
	{
		// The HQ area is anchored on a tile of the region picked with the world's
		// deterministicRandom and must connect to a state road; the HQ gets no zone.
		PlacementContext context = new PlacementContext
		{
			owner = player,
			placementArea = new RegionPlacementArea(region, region.tiles[World.instance.deterministicRandom.Next(region.tiles.count)]),
			connectionsTargetType = PlacementConnectionTargetType.STATE_ROAD
		};
		RequestBuilding(hq, context, callback);
	}

	public void BuildWarehouseInIndustrialZone(Region region, BuildingQueueRequestHandledDelegate callback = null)
	{
		if (!player.zones.TryGetZonesIfReady(region, out var zones))
		{
			throw new InvalidOperationException();
		}
		BuildWarehouse(zones.industrialZone, callback);
	}

	public void BuildWarehouseInRuralZone(Region region, BuildingQueueRequestHandledDelegate callback = null)
	{
		if (!player.zones.TryGetZonesIfReady(region, out var zones))
		{
			throw new InvalidOperationException();
		}
		BuildWarehouse(zones.ruralZone, callback);
	}

	public void BuildWarehouse(RegionZone zone, BuildingQueueRequestHandledDelegate callback = null)
	{
		PlacementContext context = new PlacementContext
		{
			owner = player,
			zone = zone,
			placementArea = new RegionPlacementArea(zone.region, zone.center),
			connectionsTargetType = PlacementConnectionTargetType.STATE_ROAD
		};
		// The wrapped callback does zone bookkeeping before the caller's callback, and the
		// caller's callback also runs on failure.
		RequestBuilding(warehouse, context, delegate(BuildingQueueRequestHandledDelegateArgs args)
		{
			if (args.state == BuildingQueueRequestState.SUCCEEDED)
			{
				// Lays a road ring around the new warehouse, corners included, for this actor;
				// replaceOnlyIfBetterTier leaves existing roads unless the new tier is better, and
				// the pooled list is returned afterwards.
				List<int> list = ListPool<int>.Get();
				args.building.topology.GetPathAroundBuilding(list, PathHelper.MakePathOptions.INCLUDE_CORNERS);
				_moduleOwner = args.building.moduleOwner;
				ConnectivityUtils.PlacePath(ConnectivityNetworks.Road.realityLayer, list, 0, replaceOnlyIfBetterTier: true, actor);
				ListPool<int>.Return(list);
				// The warehouse is added to the zone only after its surrounding road is placed.
				zone.AddWarehouse(args.building.GetComponent<Warehouse>());
			}
			callback?.Invoke(args);
		});
	}

	public void BuildTruckDepot(Warehouse target, BuildingQueueRequestHandledDelegate callback = null)
	{
		if (!player.zones.TryGetZonesIfReady(target.building.region, out var zones))
		{
			throw new InvalidOperationException();
		}
		// The depot's zone is the zone holding the target warehouse.
		zones.FindBuildingZone(target.building, out var zone);
		// The depot is placed in the warehouse's module-owner area, connects to the warehouse's
		// road connection tile, and has the warehouse as hub, so ValidateRequest checks CanBuild
		// against that hub's module owner.
		PlacementContext context = new PlacementContext
		{
			owner = player,
			zone = zone,
			placementArea = new ModuleOwnerPlacementArea(target.building.moduleOwner),
			connectionsTargetType = PlacementConnectionTargetType.TILE,
			connectionsTarget = target.building.topology.GetRoadConnection(),
			hub = target.building
		};
		RequestBuilding(truckDepot, context, delegate(BuildingQueueRequestHandledDelegateArgs args)
		{
			if (args.state == BuildingQueueRequestState.SUCCEEDED)
			{
				zone.Add(args.building);
			}
			callback?.Invoke(args);
		});
	}

	public void BuildGathererInIndustrialZone(Building prefab, Region region, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
	{
		if (!player.zones.TryGetZonesIfReady(region, out var zones))
		{
			throw new InvalidOperationException();
		}
		BuildGatherer(prefab, zones.industrialZone, warehouse, callback);
	}

	public void BuildGathererInRuralZone(Building prefab, Region region, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
	{
		if (!player.zones.TryGetZonesIfReady(region, out var zones))
		{
			throw new InvalidOperationException();
		}
		BuildGatherer(prefab, zones.ruralZone, warehouse, callback);
	}

	public void BuildGatherer(Building prefab, RegionZone zone, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
	{
		// Without an explicit warehouse, the zone's lastWarehouse is used, and the method throws
		// if there is none.
		warehouse = warehouse ?? zone.lastWarehouse;
		if (ReferenceEquals(warehouse, null))
		{
			throw new InvalidOperationException();
		}
		// The resource area is searched for the product of the first result entry of the prefab's
		// first recipe, so the prefab needs a recipeUser with at least one recipe and one result
		// entry.
		ProductDefinition definition = prefab.recipeUser.availableRecipes[0].result.entries[0].definition;
		PlacementContext context = new PlacementContext
		{
			owner = player,
			zone = zone,
			placementArea = new ResourcePlacementArea(zone.region, warehouse, prefab.moduleOwner, definition),
			warehouse = warehouse,
			connectionsTargetType = PlacementConnectionTargetType.STATE_ROAD
		};
		RequestBuilding(prefab, context, delegate(BuildingQueueRequestHandledDelegateArgs args)
		{
			if (args.state == BuildingQueueRequestState.SUCCEEDED)
			{
				zone.AddGatherer(args.building.recipeUser);
			}
			callback?.Invoke(args);
		});
	}

	public void BuildProducerInIndustrialZone(Building prefab, Region region, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
	{
		if (!player.zones.TryGetZonesIfReady(region, out var zones))
		{
			throw new InvalidOperationException();
		}
		BuildProducer(prefab, zones.industrialZone, warehouse, callback);
	}

	public void BuildProducerInRuralZone(Building prefab, Region region, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
	{
		if (!player.zones.TryGetZonesIfReady(region, out var zones))
		{
			throw new InvalidOperationException();
		}
		BuildProducer(prefab, zones.ruralZone, warehouse, callback);
	}

	public void BuildProducer(Building prefab, RegionZone zone, Warehouse warehouse = null, BuildingQueueRequestHandledDelegate callback = null)
	{
		warehouse = warehouse ?? zone.lastWarehouse;
		if (ReferenceEquals(warehouse, null))
		{
			throw new InvalidOperationException();
		}
		// Producers sit around the warehouse and connect to its road connection tile;
		// connectionsTargetType is left at its default here.
		int target = warehouse.building.topology.GetRoadConnection();
		PlacementContext context = new PlacementContext
		{
			owner = player,
			zone = zone,
			placementArea = new WarehousePlacementArea(warehouse),
			warehouse = warehouse,
			connectionsTarget = target
		};
		RequestBuilding(prefab, context, delegate(BuildingQueueRequestHandledDelegateArgs args)
		{
			if (args.state == BuildingQueueRequestState.SUCCEEDED)
			{
				zone.AddProducer(args.building.recipeUser);
			}
			callback?.Invoke(args);
		});
	}

	/// <summary>
	/// Needs no zone readiness check and has no throwing path of its own; the zone is found from
	/// the module owner's building.
	/// </summary>
	public void BuildModule(ModuleOwner moduleOwner, BuildingQueueRequestHandledDelegate callback = null)
	{
		Region region = moduleOwner.building.region;
		player.zones.TryGetZones(region, out var zones);
		zones.FindBuildingZone(moduleOwner.building, out var zone);
		int target = moduleOwner.building.topology.GetRoadConnection();
		// The module goes inside the owner's module area with the owner's building as hub, and the
		// prefab comes from moduleOwner.modulePrefab.
		PlacementContext context = new PlacementContext
		{
			owner = player,
			zone = zone,
			placementArea = new ModuleOwnerPlacementArea(moduleOwner),
			hub = moduleOwner.building,
			connectionsTarget = target
		};
		// The caller's callback is passed straight through, with no zone registration on success.
		RequestBuilding(moduleOwner.modulePrefab, context, callback);
	}
}
