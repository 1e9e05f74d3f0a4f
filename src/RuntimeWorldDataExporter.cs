/*
 * Builds a WorldData snapshot of the running game by reading global singletons (World, State, the
 * region, building and settlement managers and the road network) and copying their state into
 * plain exported records. ExportWorld creates the object and runs each Export step on it in turn,
 * and each step fills only its own fields. Buildings get fresh GUID strings so that other records,
 * such as module contexts and manual destination jobs, can refer to another building by string
 * instead of by object. Roads are grouped by owning actor, with state and local player roads
 * merged into one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class RuntimeWorldDataExporter
    {
        public static WorldData ExportWorld()
        {
            // ScriptableObjects are created through CreateInstance rather than a constructor, so
            // the snapshot starts as an in-memory instance with no asset behind it.
            WorldData worldData = ScriptableObject.CreateInstance<WorldData>();
            ExportTerrain(worldData);
            ExportResources(worldData);
            ExportRegions(worldData);
            ExportBuildings(worldData);
            ExportRoads(worldData);
            ExportStateConnections(worldData);
            return worldData;
        }

        static void ExportStateConnections(WorldData exported)
        {
            exported.stateConnections = State.instance.stateConnections.ToArray();
        }

        static void ExportTerrain(WorldData exported)
        {
            exported.height = World.instance.height.GetHeightData().ToArray();
            exported.water = World.instance.water.GetWaterData().ToArray();
            // Each biome entry is cast to byte, so the export holds one byte per entry in
            // enumeration order.
            exported.biomes = World.instance.biomes.biomes.Cast<byte>().ToArray();
        }

        static void ExportResources(WorldData exported)
        {
            // Null slots are skipped, so the exported array can be shorter than the source list;
            // each node keeps only its prefab and the tile index under its world position.
            exported.resources = World.instance.resourceNodes.resourceNodes.Where(resource => resource != null).Select(resource =>
            {
                WorldData.ExportedResource exportedResource = new WorldData.ExportedResource();
                exportedResource.prefab = resource.prefab;
                exportedResource.tile = Tile.GetIndex(resource.transform.position);
                return exportedResource;
            }).ToArray();
        }

        static void ExportRegions(WorldData exported)
        {
            exported.regions = ManagerBehaviour<RegionManager>.instance.regions.Select(region =>
            {
                WorldData.ExportedRegion exportedRegion = new WorldData.ExportedRegion
                {
                    center = region.center,
                    tiles = region.tiles.ToArray()
                };

                SettlementBase settlement = region.settlement;
                // Unity's object truthiness treats a missing or destroyed settlement as false,
                // which leaves hasSettlement false and the settlement fields at their defaults.
                if (settlement)
                {
                    exportedRegion.hasSettlement = true;
                    exportedRegion.settlementName = settlement.settlementName;
                    exportedRegion.settlementPopulation = settlement.population;
                    exportedRegion.settlementType = settlement.type;
                    exportedRegion.config = settlement.config;
                }

                exportedRegion.sites = region.resourceSites.Select(site => 
                {
                    WorldData.ExportedResourceSite ers = new WorldData.ExportedResourceSite();
                    ers.resource = site.resource;
                    ers.center = site.center;
                    ers.amount = site.resourceAmount;
                    // Site nodes are stored as tile indices rather than object references.
                    ers.nodeTiles = site.nodes.Select(node => Tile.GetIndex(node.transform.position)).ToArray();
                    return ers;
                }).ToArray();

                return exportedRegion;
            }).ToArray();
        }

        static void ExportBuildings(WorldData exported)
        {
            // Create a lookup dictionary for the buildings but tiny optimization for future loop
            Dictionary<string, Building> guidToBuilding = new Dictionary<string, Building>();
            // The two maps work in opposite directions: guidToBuilding lets the second pass get
            // back to the live Building, and buildingToExported turns a referenced Building into
            // its exported record and GUID.
            Dictionary<Building, WorldData.ExportedBuilding> buildingToExported = new Dictionary<Building, WorldData.ExportedBuilding>();

            exported.buildings = ManagerBehaviour<BuildingManager>.instance.buildingsList.Select(building =>
            {
                WorldData.ExportedBuilding exportedBuilding = new WorldData.ExportedBuilding
                {
                    // we need all of the exported buildings to have a unique guid so that we can use that guid when exporting context
                    guid = Guid.NewGuid().ToString(),
                    prefab = building.prefab,
                    tile = Tile.GetIndex(building.transform.position),
                    rotation = Tile.GetDirection(building.transform.rotation)
                };

                // Both maps are filled for every building during the first pass, because the
                // second pass can refer to any building in the list, including ones that come
                // later.
                guidToBuilding[exportedBuilding.guid] = building;
                buildingToExported[building] = exportedBuilding;

                Settlement settlement = building.buildingOwner as Settlement;
                if (settlement)
                {
                    exportedBuilding.settlement = settlement.settlementName;
                }

                // A building with no BuildingNameGenerator in its children keeps its current name
                // as an override; one that has a generator leaves nameOverride unset.
                if (!building.GetComponentInChildren<BuildingNameGenerator>())
                {
                    exportedBuilding.nameOverride = building.buildingName;
                }

                RecipeUser recipeUser = building.GetComponent<RecipeUser>();
                if (recipeUser)
                {
                    exportedBuilding.recipe = recipeUser.currentRecipe;
                }

                // Only the local player's buildings are flagged; settlement-owned buildings are
                // marked by the settlement name set above instead.
                if (building.buildingOwner == Player.localPlayer)
                {
                    exportedBuilding.playerOwned = true;
                }

                return exportedBuilding;
            }).ToArray();

            // The second pass handles player-owned buildings only and needs the first pass
            // finished, since it resolves references through both maps; a referenced building
            // missing from buildingsList makes the dictionary indexer throw KeyNotFoundException.
            foreach (WorldData.ExportedBuilding exportedBuilding in exported.buildings)
            {
                if (!exportedBuilding.playerOwned)
                {
                    continue;
                }

                Building relevantBuilding = guidToBuilding[exportedBuilding.guid];


                // if the building we are exporting belongs to a module, we need to find it's context and export it
                Module module = relevantBuilding.GetComponent<Module>();
                if (module)
                {
                    // This logic only exports the context for the module.
                    WorldData.ExportedBuilding exportedContext = buildingToExported[module.moduleOwner.building];
                    // The context is stored as the owning building's GUID, so it can be resolved
                    // again from the exported array alone.
                    exportedBuilding.context = exportedContext.guid;
                }

                // export current manual destination slots for belts / pipes
                ManualDestinationManager manualDestinationManager = relevantBuilding.GetComponent<ManualDestinationManager>();
                if (manualDestinationManager)
                {
                    // The list is pooled; its contents are copied into a new array before it goes
                    // back to the pool, so the exported record never holds the pooled list.
                    List<WorldData.ExportedJob> allExportableJobs = ListPool<WorldData.ExportedJob>.Get();

                    foreach (ManualDestinationSlot slot in manualDestinationManager.slots)
                    {
                        if (slot.destination == null) continue;
                        
                        BuildingBehaviour behaviour = slot.destination as BuildingBehaviour;
                        // The as cast gives null when the destination is not a BuildingBehaviour,
                        // and Unity's bool check then skips that slot along with any destroyed
                        // one.
                        if (!behaviour)
                        {
                            continue;
                        }

                        allExportableJobs.Add(new WorldData.ExportedJob
                        {
                            origin = exportedBuilding.guid,
                            destination = buildingToExported[behaviour.building].guid,
                            product = slot.product
                        });
                    }

                    exportedBuilding.manualDestinations = allExportableJobs.ToArray();
                    ListPool<WorldData.ExportedJob>.Return(allExportableJobs);
                }
            }

            // lastly we need to sort the exported buildings such that we export player owned buildings last
            Array.Sort(exported.buildings, (x, y) => {
                
                // both of the buildings are player owned; we need to check the context and sort accordingly
                if (x.playerOwned && y.playerOwned)
                {
                    // Among player-owned buildings, those without a context sort before those with
                    // one; for example [P+context, NPC, P] becomes [NPC, P, P+context], so a
                    // module's context is placed earlier in the array than the module itself.
                    bool xHasContext = !string.IsNullOrEmpty(x.context);
                    bool yHasContext = !string.IsNullOrEmpty(y.context);

                    if (xHasContext && !yHasContext)
                    {
                        return 1;
                    }

                    if (yHasContext && !xHasContext)
                    {
                        return -1;
                    }

                    return 0;
                }

                // Any player-owned building goes after any building that isn't player-owned.
                // Array.Sort is not stable, so the order within each equal group can change.
                if (x.playerOwned)
                {
                    return 1;
                }

                if (y.playerOwned)
                {
                    return -1;
                }

                return 0;
            });
        }

        static void ExportRoads(WorldData exported)
        {
            // Every road tile is read once and the same array is passed to each GetRoads call,
            // which filters it by owner.
            ConnectivityNetworkLayer roadNetwork = ConnectivityNetworks.Road.realityLayer;

            int[] allTiles = roadNetwork.GetAllTiles().ToArray();

            List<WorldData.ExportedRoadList> allRoads = new List<WorldData.ExportedRoadList>();

            // our state roads do not have an appropriate owner, but we can export them as though they are owned by the state
            WorldData.ExportedRoadList stateRoads = GetRoads(State.instance, allTiles);

            // other state roads are inclusive of this, but we currently don't apply ownership selectively in the workers module system
            WorldData.ExportedRoadList playerRoads = GetRoads(Player.localPlayer, allTiles);

            // always add under state, as the state roads should be applied first
            stateRoads.roads = stateRoads.roads.Concat(playerRoads.roads).ToArray();
            // Tiers and connectivity are appended in the same order as roads, which keeps the
            // three arrays index-aligned.
            stateRoads.tiers = stateRoads.tiers.Concat(playerRoads.tiers).ToArray();
            stateRoads.connectivity = stateRoads.connectivity.Concat(playerRoads.connectivity).ToArray();
            allRoads.Add(stateRoads);

            // Each settlement gets its own list tagged with its name, while the combined state
            // list leaves settlement unset; road tiles owned by any other actor are left out of
            // the export.
            foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                WorldData.ExportedRoadList settlementRoads = GetRoads(settlement, allTiles);
                settlementRoads.settlement = settlement.settlementName;
                allRoads.Add(settlementRoads);
            }

            exported.roads = allRoads.ToArray();
        }

        /// <summary>
        /// Filter out the road tiles that are owned by a certain actor.
        /// </summary>
        static WorldData.ExportedRoadList GetRoads(IActor actor, int[] allRoads)
        {
            ConnectivityNetworkLayer layer = ConnectivityNetworks.Road.realityLayer;
            TierModule tieredRoadModule = layer.GetComponent<TierModule>();

            // Ownership is compared with ==, so only tiles whose owner is this exact actor are
            // kept.
            int[] relevantRoads = allRoads.Where(r => layer.GetOwner(r) == actor).ToArray();
            WorldData.ExportedRoadList exportedRoadList = new WorldData.ExportedRoadList();
            exportedRoadList.roads = relevantRoads;
            // Tiers and connectivity are produced in the same order as relevantRoads, so index i
            // in each array describes the same tile.
            exportedRoadList.tiers = relevantRoads.Select(road => (int)tieredRoadModule.GetTier(road)).ToArray();
            exportedRoadList.connectivity = relevantRoads.Select(r => layer.GetConnectivity(r)).ToArray();

            return exportedRoadList;
        }
    }
}
