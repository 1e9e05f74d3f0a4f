/*
 * Holds the per-actor modifiers the game queries. Tables of additive offsets cover production,
 * recipes, prices, upkeep, vehicle dispatch cost and speed, building cost, demand, loans and
 * terraforming, and three actor-wide floats cover state trade prices and research speed. The add
 * methods and ApplyWorldEventEffect accumulate raw offsets. The get methods turn a summed offset
 * into a multiplier of 1 plus the offset, clamped at zero. A context-menu command prints the
 * non-zero offsets of several tables while the game is running.
 */
using System;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class ActorModifiers : ActorComponent, IActorModifiers
    {
        private readonly ActorModifier<Building> _productionEfficiencyModifiers = new ActorModifier<Building>();
        private readonly ActorModifier<Recipe> _perRecipeProductionModifiers = new ActorModifier<Recipe>();
        private readonly ActorModifier<ProductDefinition> _productPriceModifiers = new ActorModifier<ProductDefinition>();
        private readonly ActorModifier<Building> _upkeepModifiers = new ActorModifier<Building>();
        private readonly ActorModifier<NetworkManager> _dispatchCostModifiers = new ActorModifier<NetworkManager>();
        private readonly ActorModifier<NetworkManager> _speedModifiers = new ActorModifier<NetworkManager>();
        private readonly ActorModifier<Building> _buildingCostModifiers = new ActorModifier<Building>();
        private readonly ActorModifier<ProductDefinition> _demandModifiers = new ActorModifier<ProductDefinition>();
        private readonly ActorModifier<SettlementBase> _loanInterestModifiers = new ActorModifier<SettlementBase>();
        private readonly ActorModifier<SettlementBase> _loanPaymentModifiers = new ActorModifier<SettlementBase>();
        /// <summary>
        /// Keyed only by region: every entry uses the constant object 0.
        /// </summary>
        private readonly ActorModifier<int> _terraformingCostModifiers = new ActorModifier<int>();

        /// <summary>
        /// Actor-wide offsets with no region or key object. ApplyWorldEventEffect is the only shown
        /// writer of these fields.
        /// </summary>
        private float _stateSoldProductsPriceModifier;
        private float _stateBoughtProductsPriceModifier;
        private float _researchSpeedModifier;

        /// <summary>
        /// Sums the recipe's global offset and, for a non-null region, its offset in that region.
        /// </summary>
        public float GetRecipeTimeModifier(Region region, Recipe recipe)
        {
            return GetModifier(_perRecipeProductionModifiers, recipe, region);
        }
        
        /// <summary>
        /// The region is read from the placed building before the building is swapped for its
        /// prefab. The lookup key is the prefab, while the region comes from where this instance
        /// stands.
        /// </summary>
        public float GetProductionEfficiencyModifier(Building building)
        {
            var region = building.region;
            building = GetBuildingPrefab(building);
            return GetModifier(_productionEfficiencyModifiers, building, region);
        }
        
        public float GetProductPriceModifier(ProductDefinition product, Region region = null)
        {
            return GetModifier(_productPriceModifiers, product, region);
        }

        public void AddProductPriceModifier(float modifier, ProductDefinition product, Region region = null)
        {
            _productPriceModifiers.AddModifier(modifier, product, region);
        }
        
        /// <summary>
        /// Same order as GetProductionEfficiencyModifier: the region comes from the instance and
        /// the key from the prefab.
        /// </summary>
        public float GetUpkeepModifier(Building building)
        {
            var region = building.region;
            building = GetBuildingPrefab(building);
            return GetModifier(_upkeepModifiers, building, region);
        }
        
        /// <summary>
        /// Normalising to the prefab here matches GetUpkeepModifier, so an offset added through any
        /// copy of a building is read back for every copy.
        /// </summary>
        public void AddUpkeepModifier(float modifier, Building prefab, Region region = null)
        {
            prefab = GetBuildingPrefab(prefab);
            _upkeepModifiers.AddModifier(modifier, prefab, region);
        }

        public float GetVehicleDispatchCostModifier(NetworkManager network, Region region = null)
        {
            return GetModifier(_dispatchCostModifiers, network, region);
        }
        
        public void AddVehicleDispatchCostModifier(float modifier, NetworkManager network, Region region = null)
        {
            _dispatchCostModifiers.AddModifier(modifier, network, region);
        }
        
        public float GetVehicleSpeedModifier(NetworkManager network, Region region = null)
        {
            return GetModifier(_speedModifiers, network, region);
        }

        public void AddVehicleSpeedModifier(float modifier, NetworkManager network, Region region = null)
        {
            _speedModifiers.AddModifier(modifier, network, region);
        }
        
        /// <summary>
        /// Unlike the upkeep and efficiency getters, this takes its region from the caller rather
        /// than from the building.
        /// </summary>
        public float GetBuildingCostModifier(Building building, Region region = null)
        {
            building = GetBuildingPrefab(building);
            return GetModifier(_buildingCostModifiers, building, region);
        }
        
        public void AddBuildingCostModifier(float modifier, Building prefab, Region region = null)
        {
            prefab = GetBuildingPrefab(prefab);
            _buildingCostModifiers.AddModifier(modifier, prefab, region);
        }

        public float GetDemandModifier(ProductDefinition product, Region region = null)
        {
            return GetModifier(_demandModifiers, product, region);
        }
        
        public void AddDemandModifier(float modifier, ProductDefinition product, Region region = null)
        {
            _demandModifiers.AddModifier(modifier, product, region);
        }

        /// <summary>
        /// Example: an accumulated offset of -0.3 gives 0.7, and an offset of -1.5 is clamped to 0.
        /// </summary>
        public float GetStateSoldProductsPriceModifier()
        {
            return Mathf.Max(1.0f + _stateSoldProductsPriceModifier, 0.0f);
        }

        public float GetStateBoughtProductsPriceModifier()
        {
            return Mathf.Max(1.0f + _stateBoughtProductsPriceModifier, 0.0f);
        }

        public float GetResearchSpeedModifier()
        {
            return Mathf.Max(1.0f + _researchSpeedModifier, 0.0f);
        }

        /// <summary>
        /// Loan offsets are added and read without a region, so they live only in the global table,
        /// one entry per settlement.
        /// </summary>
        public float GetLoanInterestModifier(SettlementBase settlement)
        {
            return GetModifier(_loanInterestModifiers, settlement);
        }
        
        public void AddLoanInterestModifier(float modifier, SettlementBase settlement)
        {
            _loanInterestModifiers.AddModifier(modifier, settlement);
        }
        
        public float GetLoanPaymentModifier(SettlementBase settlement)
        {
            return GetModifier(_loanPaymentModifiers, settlement);
        }
        
        public void AddLoanPaymentModifier(float modifier, SettlementBase settlement)
        {
            _loanPaymentModifiers.AddModifier(modifier, settlement);
        }

        /// <summary>
        /// The object key is always 0, so only the region tells entries apart. A null region reads
        /// just the global entry.
        /// </summary>
        public float GetTerraformingCostModifier(Region region)
        {
            return GetModifier(_terraformingCostModifiers, 0, region);
        }

        public void AddTerraformingCostModifier(float modifier, Region region)
        {
            _terraformingCostModifiers.AddModifier(modifier, 0, region);
        }
        
        /// <summary>
        /// Shared conversion from a summed offset to a multiplier: 1 plus the offset, floored at 0
        /// so a large negative offset cannot yield a negative value. Example: a global offset of
        /// 0.2 and a regional offset of 0.1 give 1.3.
        /// </summary>
        private float GetModifier<T>(ActorModifier<T> modifier, T obj, Region region = null)
        {
            return Mathf.Max(1.0f + modifier[obj, region], 0.0f);
        }

        /// <summary>
        /// Adds the modifier to the table chosen by the effect type, once per listed building,
        /// recipe or product, using the effect's region; a null region means actor-wide. Effect
        /// types not handled here throw NotImplementedException.
        /// </summary>
        public void ApplyWorldEventEffect(WorldEventEffect effect, float modifier)
        {
            // Resolved only when the effect names a network. Otherwise it stays null when passed
            // to the dispatch-cost and speed cases.
            ConnectivityNetwork cachedNetwork = null;

            if (!string.IsNullOrEmpty(effect.network))
            {
                cachedNetwork = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(effect.network);
            }

            switch (effect.data.type)
            {
                case WorldEventEffectType.BuildingEfficiency:
                    foreach (var building in effect.buildings)
                    {
                        _productionEfficiencyModifiers.AddModifier(modifier, building, effect.region);
                    }
                    break;
                
                case WorldEventEffectType.RecipeProduction:
                    foreach (var recipe in effect.recipes)
                    {
                        _perRecipeProductionModifiers.AddModifier(modifier, recipe, effect.region);
                    }
                    break;
                
                case WorldEventEffectType.ProductPrice:
                    foreach (var product in effect.products)
                    {
                        AddProductPriceModifier(modifier, product, effect.region);
                    }
                    break;
                    
                case WorldEventEffectType.Upkeep:
                    foreach (var building in effect.buildings)
                    {
                        AddUpkeepModifier(modifier, building, effect.region);
                    }
                    break;
                    
                case WorldEventEffectType.DispatchCost:
                    AddVehicleDispatchCostModifier(modifier, cachedNetwork, effect.region);
                    break;
                    
                case WorldEventEffectType.NetworkSpeed:
                    AddVehicleSpeedModifier(modifier, cachedNetwork, effect.region);
                    break;
                    
                case WorldEventEffectType.BuildingCost:
                    foreach (var building in effect.buildings)
                    {
                        AddBuildingCostModifier(modifier, building, effect.region);
                    }
                    break;
                    
                case WorldEventEffectType.Demand:
                    foreach (var product in effect.products)
                    {
                        AddDemandModifier(modifier, product, effect.region);
                    }
                    break;
                
                // The three state and research cases ignore the effect's region and its lists.
                case WorldEventEffectType.StateSoldProductsPrice:
                    _stateSoldProductsPriceModifier += modifier;
                    break;
                
                case WorldEventEffectType.StateBoughtProductsPrice:
                    _stateBoughtProductsPriceModifier += modifier;
                    break;
                
                case WorldEventEffectType.ResearchSpeed:
                    _researchSpeedModifier += modifier;
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the prefab when the building has one, else the building itself, so a prefab maps
        /// to itself.
        /// </summary>
        private Building GetBuildingPrefab(Building building)
        {
            return building.prefab != null ? building.prefab : building;
        }

        /// <summary>
        /// Enables the Log context-menu item only in play mode.
        /// </summary>
        [ContextMenu("Log", true)]
        private bool ValidateLog()
        {
            return Application.isPlaying;
        }
        
        /// <summary>
        /// Prints the raw accumulated offsets, not the clamped multipliers, grouped under category
        /// headings, to the Unity console.
        /// </summary>
        [ContextMenu("Log")]
        private void Log()
        {
            var str = new StringBuilder();
            str.AppendLine($"<color=green>{actor.actorName} current Modifiers:</color>");
            
            str.AppendLine("Price Modifiers");
            LogModifiers(str, _productPriceModifiers, product => product.productName);
            
            str.AppendLine("Production Modifiers");
            LogModifiers(str, _productionEfficiencyModifiers, building => building.buildingName);
            LogModifiers(str, _perRecipeProductionModifiers, recipe => recipe.name);

            str.AppendLine("Upkeep Modifiers");
            LogModifiers(str, _upkeepModifiers, building => building.buildingName);
            
            str.AppendLine("Dispatch Cost Modifiers");
            // No name function is passed, so these entries print using ToString().
            LogModifiers<NetworkManager>(str, _dispatchCostModifiers);
            
            str.AppendLine("Speed Modifiers");
            LogModifiers<NetworkManager>(str, _speedModifiers);
            
            str.AppendLine("Demand Modifiers");
            LogModifiers<ProductDefinition>(str, _demandModifiers);

            Debug.Log(str.ToString());
        }

        /// <summary>
        /// Writes one tab-indented line per entry whose offset rounds to a non-zero percentage.
        /// Example: 0.254 becomes 25 and prints "+25%", -0.1 becomes -10 and prints "-10%", and
        /// 0.004 rounds to 0 and is skipped.
        /// </summary>
        private void LogModifiers<T>(StringBuilder str, ActorModifier<T> modifier, Func<T, string> name = null)
        {
            if (name == null)
            {
                name = obj => obj.ToString();
            }

            foreach (var entry in modifier.GetLogEntries())
            {
                var percentage = Mathf.RoundToInt(100.0f * entry.modifier);
                if (percentage == 0)
                    continue;

                // Global entries have no region, so they print Guid.Empty as their region id.
                var regionID = Guid.Empty;
                if (entry.region != null)
                {
                    regionID = entry.region.id;
                }
                
                str.AppendFormat("\t{0} {1:+0;-#}% ({2})", name(entry.obj), percentage, regionID);
                str.AppendLine();
            }
            
            // A blank line separates this table from the next heading.
            str.AppendLine();
        }
    }
}
