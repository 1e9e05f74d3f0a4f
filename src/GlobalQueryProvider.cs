/*
 * Shows query-tool information for whatever lies under the mouse: a building, a resource node, a
 * network tile, plain terrain, or an off-map placeholder. Awake binds each serialized
 * QueryParameter's valueGetter to a private method and groups the parameters into per-category
 * lists. Update picks a target, then concatenates the matching lists, always ending with the
 * terrain rows, and passes them with the target to QueryToolUI.ShowInfo. _subContext remembers the
 * target currently shown, so ShowInfo runs only when the target changes and the previous target is
 * hidden first. Many getters ignore their context argument and read MousePos directly, so they
 * describe the tile under the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [LocalizedType]
    public class GlobalQueryProvider : MonoBehaviour
    {


        /// <summary>
        /// Parameter groups are filled once in Awake and only read afterwards; Update joins them
        /// lazily with Enumerable.Concat and never copies or changes them.
        /// </summary>
        private List<QueryParameter> networkParametersList = new List<QueryParameter>();
        private List<QueryParameter> terrainParametersList = new List<QueryParameter>();
        private List<QueryParameter> resourceNodeParametersList = new List<QueryParameter>();
        private List<QueryParameter> buildingParametersList = new List<QueryParameter>();
        private List<QueryParameter> recipeUserParametersList = new List<QueryParameter>();
        /// <summary>
        /// Awake replaces this with a single placeholder row, shown when the cursor is off the map
        /// or on a border tile.
        /// </summary>
        private List<QueryParameter> noParameters = new List<QueryParameter>();

        /// <summary>
        /// Panel title for bare terrain; networksTile is the title used when a network occupies the
        /// hovered tile.
        /// </summary>
        public string terrainTitle;
        public string networksTile;
        public TerrainParameters terrainParameters;
        public NetworkParameters networkParameters;
        public BuildingParameters buildingParameters;
        public ResourceNodeParameters resourceNodeParameters;
        public RecipeUserParameters recipeUserParameters;
        [NonLocalizedField] public GeneralLocalizations generalLocalizations;
        [NonLocalizedField] public QueryLocalizations queryLocalizations;

        /// <summary>
        /// Target this provider last showed: the provider itself when off the map, a Building, a
        /// ResourceNode, or the ConnectivityNetworkManager. It is cleared when only terrain or
        /// nothing is shown.
        /// </summary>
        private UnityEngine.Object _subContext;

        private void Awake()
        {
            // Every getter receives the context object, but most ignore it and read the cursor
            // position instead.
            terrainParameters.pollutionParameter.valueGetter = PollutionAmountParameter;
            terrainParameters.heightParameter.valueGetter = HeightParameter;

            networkParameters.trafficParameter.valueGetter = HeatParameter;
            networkParameters.networksParameter.valueGetter = NetworksParameter;

            terrainParameters.regionParameter.valueGetter = RegionParameter;
            terrainParameters.coordinates.valueGetter = CoordinatesParameter;
            terrainParameters.healingPower.valueGetter = HealingPowerParameter;
            networkParameters.networkOwnerParameter.valueGetter = NetworkOwnerParameter;
            networkParameters.networkSpeedParameter.valueGetter = NetworkSpeedParameter;


            resourceNodeParameters.resourceProductParameter.valueGetter = ResourceProductParameter;
            resourceNodeParameters.resourceAmountParameter.valueGetter = ResourceAmountParameter;

            buildingParameters.buildingOwnerParameter.valueGetter = BuildingOwnerParameter;
            terrainParameters.regionOwnerParameter.valueGetter = RegionOwnerParameter;
            buildingParameters.buildingNameParameter.valueGetter = BuildingNameParameter;
            buildingParameters.placementTypeParameter.valueGetter = PlacementTypeParameter;
            buildingParameters.buildingTypeParameter.valueGetter = BuildingTypeParameter;
            buildingParameters.buildingStatusParameter.valueGetter = BuildingStatusParameter;

            recipeUserParameters.recipeOutputsParameters.valueGetter = RecipeOutputsParameter;
            recipeUserParameters.efficiencyParameter.valueGetter = EfficiencyParameter;

            // The order of these Add calls is the order of each group's rows in the sequence
            // passed to ShowInfo.
            networkParametersList.Add(networkParameters.networksParameter);
            networkParametersList.Add(networkParameters.networkOwnerParameter);
            networkParametersList.Add(networkParameters.networkSpeedParameter);
            networkParametersList.Add(networkParameters.trafficParameter);

            terrainParametersList.Add(terrainParameters.pollutionParameter);
            terrainParametersList.Add(terrainParameters.heightParameter);
            terrainParametersList.Add(terrainParameters.regionParameter);
            terrainParametersList.Add(terrainParameters.coordinates);
            terrainParametersList.Add(terrainParameters.healingPower);
            terrainParametersList.Add(terrainParameters.regionOwnerParameter);

            resourceNodeParametersList.Add(resourceNodeParameters.resourceProductParameter);
            resourceNodeParametersList.Add(resourceNodeParameters.resourceAmountParameter);

            buildingParametersList.Add(buildingParameters.buildingNameParameter);
            buildingParametersList.Add(buildingParameters.buildingTypeParameter);
            buildingParametersList.Add(buildingParameters.placementTypeParameter);
            buildingParametersList.Add(buildingParameters.buildingOwnerParameter);
            buildingParametersList.Add(buildingParameters.buildingStatusParameter);

            recipeUserParametersList.Add(recipeUserParameters.recipeOutputsParameters);
            recipeUserParametersList.Add(recipeUserParameters.efficiencyParameter);

            // Both the row name and its value are an em dash.
            noParameters = new List<QueryParameter>()
            {
                new QueryParameter()
                {
                    _name = "—", 
                    valueGetter = _ => "—"
                }
            };
        }

        /// <summary>
        /// Hides only when the world is the current context, so info shown by any other source
        /// stays visible.
        /// </summary>
        private void ClearTerrainInfo()
        {
            if (ManagerBehaviour<QueryToolUI>.instance.currentContext==World.instance)
                ManagerBehaviour<QueryToolUI>.instance.HideInfo(World.instance);
        }

        /// <summary>
        /// Unity's object truth test also treats a destroyed target as absent.
        /// </summary>
        private void ClearSubContext()
        {
            if (_subContext)
            {
                ManagerBehaviour<QueryToolUI>.instance.HideInfo(_subContext);
                _subContext = null;
            }
        }

        private void Update()
        {
            var curContext = ManagerBehaviour<QueryToolUI>.instance.currentContext;
            // Runs only when nothing is shown, terrain is shown, or this provider's own target is
            // shown. While another source such as QueryContextBuilding owns the panel, the frame
            // does nothing.
            if (curContext == null || curContext == _subContext || curContext == World.instance)
            {
                // Hovering UI hides whatever this provider had shown.
                if (Utils.IsPointerOverUI())
                {
                    ClearSubContext();
                    ClearTerrainInfo();
                    return;
                }

                // Off-map or border tiles use the provider itself as context. SetSubContext
                // returns false on later frames, so ShowInfo runs only once per entry.
                if (!Tile.IsValidAndNotBorder(MousePos.tileIndex))
                {
                    if (SetSubContext(this))
                        ManagerBehaviour<QueryToolUI>.instance.ShowInfo(new QueryInfo(queryLocalizations.notOnMap, String.Empty), noParameters, this);
                    return;
                }

                // Targets are checked in priority order: building, then resource node, then
                // network, then bare terrain. Each branch returns, so only one target is shown per
                // frame.
                Building building = ManagerBehaviour<BuildingManager>.instance.GetBuilding(MousePos.tileIndex);
                if (building)
                {
                    if (SetSubContext(building))
                    {
                        var parameters = buildingParametersList as IEnumerable<QueryParameter>;
                        // Recipe rows are placed between the building rows and the trailing
                        // terrain rows, and only for buildings that have a RecipeUser component.
                        if (building.GetComponent<RecipeUser>()) parameters = parameters.Concat(recipeUserParametersList);

                        parameters = parameters.Concat(terrainParametersList);
                        ManagerBehaviour<QueryToolUI>.instance.ShowInfo(new QueryInfo(building.buildingName, building.description), parameters, building);
                    }

                    return;
                }

                ResourceNode resourceNode = World.instance.resourceNodes.GetResource(MousePos.tileIndex);
                if (resourceNode)
                {
                    if (SetSubContext(resourceNode))
                        ManagerBehaviour<QueryToolUI>.instance.ShowInfo(new QueryInfo(resourceNode.resourceProduct.productName, String.Empty),
                                                                        resourceNodeParametersList.Concat(terrainParametersList),
                                                                        resourceNode);
                    return;
                }

                // The context is the manager, not the network that matched. Moving from one
                // network tile to another therefore keeps the same context and does not re-show
                // the panel. The first matching network ends the search.
                foreach (ConnectivityNetwork networkEntity in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
                {
                    if (networkEntity.At(MousePos.tileIndex))
                    {
                        if (SetSubContext(ManagerBehaviour<ConnectivityNetworkManager>.instance))
                            ManagerBehaviour<QueryToolUI>.instance.ShowInfo(new QueryInfo(networksTile, String.Empty), networkParametersList.Concat(terrainParametersList),
                                                                            ManagerBehaviour<ConnectivityNetworkManager>.instance);
                        return;
                    }
                }

                // Nothing occupies the tile, so any sub-context is dropped. Terrain is then shown
                // once, and ShowInfo is skipped while the world is already the current context.
                ClearSubContext();
                if(ManagerBehaviour<QueryToolUI>.instance.currentContext!=World.instance)
                    ManagerBehaviour<QueryToolUI>.instance.ShowInfo(new QueryInfo(terrainTitle, String.Empty), terrainParametersList, World.instance);
            }
        }

        /// <summary>
        /// Returns true when the caller should call ShowInfo. Example: moving from building A to
        /// building B hides any terrain info, hides A, stores B and returns true; the next frame on
        /// B returns false.
        /// </summary>
        private bool SetSubContext(UnityEngine.Object context)
        {
            ClearTerrainInfo();
            if (_subContext == context) return false;

            if (_subContext) ManagerBehaviour<QueryToolUI>.instance.HideInfo(_subContext);


            _subContext = context;
            return true;
        }


        private string PollutionAmountParameter(UnityEngine.Object context)
        {
            // Percent format, so 0.25 shows as something like 25.00 %; the exact form depends on
            // the culture.
            return ManagerBehaviour<PollutionManager>.instance.GetPollution(MousePos.tileIndex).ToString("P");
        }

        private string HeightParameter(UnityEngine.Object context)
        {
            // Subtracts 12 from the stored height, so a stored 15 reads 3 and anything below 12
            // reads negative.
            return (World.instance.height.GetHeightTile(MousePos.tileIndex) - 12).ToString();
        }

        /// <summary>
        /// Names of networks present and owned at the tile, joined with commas and no spaces. The
        /// result is an empty string when none qualify. The pooled list goes back to the pool once
        /// joined.
        /// </summary>
        private string NetworksParameter(UnityEngine.Object context)
        {
            var tileIndex = MousePos.tileIndex;
            var names = ListPool<string>.Get();
            foreach (var networkEntity in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
            {
                if (networkEntity.At(tileIndex) && networkEntity.realityLayer.GetOwner(tileIndex) != null)
                    names.Add(networkEntity.networkName);
            }

            var joinedNames = string.Join(",", names);
            ListPool<string>.Return(names);
            return joinedNames;
        }

        private string HeatParameter(UnityEngine.Object context)
        {
            return ManagerBehaviour<TrafficHeatmapManager>.instance.GetHeatUnclamped(MousePos.tileIndex).ToString("P");
        }

        private string RegionParameter(UnityEngine.Object context)
        {
            // Falls back to the localized none text when the tile has no region.
            return ManagerBehaviour<RegionManager>.instance.GetRegionByTile(MousePos.tileIndex)?.regionName ?? generalLocalizations.ui.none;
        }

        private string CoordinatesParameter(UnityEngine.Object context)
        {
            // Shows the tile's x and y, not its linear index.
            return $"x: {MousePos.tileX} , y: {MousePos.tileY}";
        }

        private string HealingPowerParameter(UnityEngine.Object context)
        {
            // Cleaning is looked up by x and y rather than by tile index.
            return ManagerBehaviour<PollutionManager>.instance.pollutionStrategy.GetCleaning(MousePos.tileX, MousePos.tileY).ToString("P");
        }

        private string NetworkOwnerParameter(UnityEngine.Object context)
        {
            var tileIndex = MousePos.tileIndex;
            var owners = ListPool<string>.Get();
            foreach (ConnectivityNetwork networkEntity in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
            {
                // Like NetworksParameter this skips tiles with no owner before reading
                // actorName.
                if (networkEntity.At(tileIndex) && networkEntity.realityLayer.GetOwner(tileIndex) != null)
                    owners.Add(networkEntity.realityLayer.GetOwner(tileIndex).actorName);
            }
            // One entry per owned network at the tile, so an actor who owns several networks there
            // appears more than once.
            var joinedNames = string.Join(",", owners);
            ListPool<string>.Return(owners);
            return joinedNames;
        }

        private string NetworkSpeedParameter(UnityEngine.Object context)
        {
            var tileIndex = MousePos.tileIndex;
            var speeds = ListPool<string>.Get();
            foreach (ConnectivityNetwork networkEntity in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
            {
                // Unlike the two getters above, this includes networks with no owner at the tile.
                // The coefficient is computed for the local player.
                if (networkEntity.At(tileIndex))
                    speeds.Add(networkEntity.GetMovementCoefficient(tileIndex, Player.localPlayer).ToString("P"));
            }
            var joinedSpeeds = string.Join(",", speeds);
            ListPool<string>.Return(speeds);
            return joinedSpeeds;
        }

        private string ResourceProductParameter(UnityEngine.Object context)
        {
            // Both resource getters yield null rather than the none text when the context is not a
            // ResourceNode.
            return (context as ResourceNode)?.resourceProduct.productName;
        }

        private string ResourceAmountParameter(UnityEngine.Object context)
        {
            return (context as ResourceNode)?.resourceAmount.ToString();
        }

        private string BuildingOwnerParameter(UnityEngine.Object context)
        {
            // Shows the localized none text when the context is not a building or the building has
            // no owner.
            return (context as Building)?.GetOwner()?.actorName ?? generalLocalizations.ui.none;
        }

        private string RegionOwnerParameter(UnityEngine.Object context)
        {
            var tile = MousePos.tileIndex;
            var region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(tile);
            // Owner of the full permit for the hovered tile's region, not the owner of any
            // building.
            return ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, ManagerBehaviour<PermitManager>.instance.fullPermit)?.actorName ?? generalLocalizations.ui.none;
        }


        private string BuildingNameParameter(UnityEngine.Object context)
        {
            return (context as Building)?.buildingName ?? generalLocalizations.ui.none;
        }

        private string PlacementTypeParameter(UnityEngine.Object context)
        {
            // Affected tiles are scanned in order, and on each tile Coast is tested before Water.
            // The first tile carrying either tag decides, and a tile with both gives "Sand". These
            // three results are fixed strings, unlike the localized none fallback.
            var affectedTiles = (context as Building)?.topology.affectedTiles;
            if (affectedTiles != null)
            {
                foreach (var affectedTile in affectedTiles)
                {
                    if (affectedTile.HasTag("Coast"))
                        return "Sand";
                    if (affectedTile.HasTag("Water"))
                        return "Water";
                }
                return "Land";
            }

            return generalLocalizations.ui.none;
        }

        private string BuildingTypeParameter(UnityEngine.Object context)
        {
            return (context as Building)?.category?.categoryName ?? generalLocalizations.ui.none;
        }

        private string BuildingStatusParameter(UnityEngine.Object context)
        {
            // Always adds one enabled or disabled entry, plus the working entry when IsWorking is
            // set. An enabled, working building yields the two localized words joined by a comma.
            var building = context as Building;
            if (!building) return generalLocalizations.ui.none;

            var flags = ListPool<string>.Get();

            var buildingStateFlags = building.buildingStateFlags;
            if (buildingStateFlags.HasFlag(BuildingStateFlags.UserEnabled))
                flags.Add(generalLocalizations.ui.enabled);
            else
                flags.Add(generalLocalizations.ui.disabled);

            if (buildingStateFlags.HasFlag(BuildingStateFlags.IsWorking))
                flags.Add(queryLocalizations.working);

            var joinedFlags = string.Join(",", flags);
            ListPool<string>.Return(flags);
            return joinedFlags;
        }
        
        private string RecipeOutputsParameter(UnityEngine.Object context)
        {
            // The pooled list is taken before any checks, so every path returns it. A missing
            // building, RecipeUser or current recipe gives an empty string.
            var outputs = ListPool<string>.Get();
            var building = context as Building;
            var roUser = building ? building.GetComponent<RecipeUser>() : null;
            var outputProducts = roUser ? roUser.currentRecipe?.result : null;
            if (outputProducts != null)
            {
                foreach (var outputProduct in outputProducts)
                {
                    outputs.Add(outputProduct.definition.productName);
                }
            }
            var joinedFlags = String.Join(",", outputs);
            ListPool<string>.Return(outputs);
            return joinedFlags;
        }

        private string EfficiencyParameter(UnityEngine.Object context)
        {
            var building = context as Building;
            var buildingEfficiency = building ? building.GetComponent<IBuildingEfficiency>() : null;
            // A building without an IBuildingEfficiency component reports 0 as a percentage.
            return (buildingEfficiency?.efficiency ?? 0f).ToString("P");
        }




        /// <summary>
        /// Serialized groups set up in the inspector; Awake assigns their getters and copies them
        /// into the per-category lists.
        /// </summary>
        [Serializable, LocalizedType]
        public class TerrainParameters
        {
            public QueryParameter pollutionParameter;
            public QueryParameter heightParameter;
            public QueryParameter regionParameter;
            public QueryParameter coordinates;
            public QueryParameter healingPower;

            public QueryParameter regionOwnerParameter;
        }

        [Serializable, LocalizedType]
        public class NetworkParameters
        {
            public QueryParameter trafficParameter;
            public QueryParameter networksParameter;
            public QueryParameter networkOwnerParameter;
            public QueryParameter networkSpeedParameter;
        }

        [Serializable, LocalizedType]
        public class BuildingParameters
        {
            public QueryParameter buildingOwnerParameter;
            public QueryParameter buildingNameParameter;
            public QueryParameter placementTypeParameter;
            public QueryParameter buildingTypeParameter;
            public QueryParameter buildingStatusParameter;
        }

        [Serializable, LocalizedType]
        public class ResourceNodeParameters
        {
            public QueryParameter resourceProductParameter;
            public QueryParameter resourceAmountParameter;
        }

        [Serializable, LocalizedType]
        public class RecipeUserParameters
        {
            public QueryParameter recipeOutputsParameters;
            public QueryParameter efficiencyParameter;
        }
    }
}
