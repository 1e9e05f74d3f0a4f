using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Interface for an Actor's modifiers.
    /// </summary>
    /// <remarks>
    /// Actor's modifiers are gameplay meachanics which a player has unlocked.
    /// These aren't just boni, sometimes these are penalties, i.e. effects harmful to the player.
    /// </remarks>
    [SavegameEntityComponent]
    public interface IActorModifiers : IActorComponent
    {
        /// <summary>
        /// Get the modifier value to apply to the recipe execution time when the recipe is made by a Particular Actor.
        /// </summary>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        /// <param name="recipe">Recipe to make</param>
        /// <returns>
        /// Modifier value to apply (1 = unchanged, >1 = increase in product cost, <1 = decrease in product cost).
        /// </returns>
        float GetRecipeTimeModifier(Region region, Recipe recipe);

        /// <summary>
        /// Get the modifier value to apply to the recipe efficiency when the recipe is made by a Particular Actor.
        /// </summary>
        /// <param name="building">
        /// Building to be affected by this modifier.
        /// </param>
        /// <returns>
        /// Modifier value to apply (1 = unchanged, >1 = increase in product cost, <1 = decrease in product cost).
        /// </returns>
        float GetProductionEfficiencyModifier(Building building);

        /// <summary>
        /// Get the modifier value to apply to the product cost when the product is sold by a Particular Actor.
        /// </summary>
        /// <param name="product">Product to be affected</param>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        /// <returns>
        /// Modifier value to apply (1 = unchanged, >1 = increase in product cost, <1 = decrease in product cost).
        /// </returns>
        float GetProductPriceModifier(ProductDefinition product, Region region = null);

        /// <summary>
        /// Add modifier to modify product price.
        /// </summary>
        /// <param name="modifier">
        /// Modifier value to apply (1 = unchanged, >1 = increase in product cost, <1 = decrease in product cost)
        /// </param>
        /// <param name="product">
        /// Products affected by this modifier.
        /// </param>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        void AddProductPriceModifier(float modifier, ProductDefinition product, Region region = null);

        /// <summary>
        /// Get the modifier value to apply to upkeep cost when the prefab is made by a Particular Actor.
        /// </summary>
        /// <remarks>
        /// If you wish to create prefabs (e.g. if you wish to create a building),
        /// you should use <see cref="ProjectAutomata.IActorModifiers.GetBuildingCostModifier"/>.</remarks>
        /// <param name="building">
        /// Building to be affected by this modifier.
        /// </param>
        /// <returns>
        /// Modifier value to apply (1 = unchanged, >1 = decrease in product sales, <1 = increase in product sales).
        /// </returns>
        float GetUpkeepModifier(Building building);

        /// <summary>
        /// Add modifier to modify upkeep price.
        /// </summary>
        /// <param name="modifier">
        /// Modifier value to apply (1 = unchanged, >1 = decrease in product sales, <1 = increase in product sales)
        /// </param>
        /// <param name="prefab">
        /// Building affected by this modifier.
        /// </param>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        void AddUpkeepModifier(float modifier, Building prefab, Region region = null);

        /// <summary>
        /// Get the modifier value to dispatch cost in a network
        /// </summary>
        /// <param name="network">Network affected by this modifier</param>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        /// <returns>Modifier value to apply (1.0 = unchanged, >1.0 = more dispatches)</returns>
        float GetVehicleDispatchCostModifier(NetworkManager network, Region region = null);

        /// <summary>
        /// Set modifier to modify dispatch cost
        /// </summary>
        /// <param name="modifier">Modifier value to apply (1.0 = unchanged, >1.0 = more dispatches)</param>
        /// <param name="network">Network affected by this modifier</param>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        void AddVehicleDispatchCostModifier(float modifier, NetworkManager network, Region region = null);
        
        /// <summary>
        /// Get the modifier value to speed.
        /// </summary>
        /// <param name="network">Network affected by this modifier</param>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        /// <returns>Modifier value to apply (1 = unchanged, >1 = higher speed, <1 = lower speed)</returns>
        float GetVehicleSpeedModifier(NetworkManager network, Region region = null);

        /// <summary>
        /// Set modifier to modify vehcile speed.
        /// </summary>
        /// <param name="modifier">Modifier value to apply (1 = unchanged, >1 = higher speed, <1 = lower speed)</param>
        /// <param name="network">Network affected by this modifier</param>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        void AddVehicleSpeedModifier(float modifier, NetworkManager network, Region region = null);

        /// <summary>
        /// Get the modifier value to building costs when the building is built by a Particular Actor.
        /// </summary>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        /// <param name="building">
        /// Building to built.
        /// </param>
        /// <returns>Modifier value to apply (1.0 = unchanged, >1.0 = more expensive, <1.0 = cheaper)</returns>
        float GetBuildingCostModifier(Building building, Region region = null);

        /// <summary>
        /// Get the modifier value to buildings costs when the building is built by a Particular Actor.
        /// </summary>
        /// <param name="modifier">Modifier value to apply (1.0 = unchanged, >1.0 = more expensive, <1.0 = cheaper)</param>
        /// <param name="prefab">
        /// Buildings affected by this modifier.
        /// </param>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        void AddBuildingCostModifier(float modifier, Building prefab, Region region = null);

        /// <summary>
        /// Get the modifier value to product demand when the product is believed by a Particular Actor.
        /// </summary>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        /// <path name="product">
        /// Product to get demand modifier.
        /// </path>
        
        /// <returns>
        /// Modifier value to apply (1 = unchanged, &gt;1 = higher demand, &lt;1 = lower demand).
        /// </returns>
        float GetDemandModifier(ProductDefinition product, Region region = null);
        
        /// <summary>
        /// Get the modifier value to product demand when the product is believed by a Particular Actor.
        /// </summary>
        /// <param name="modifier">
        /// Modifier value to apply (1 = unchanged, &gt;1 = higher demand, &lt;1 = lower demand)
        /// </param>
        /// <param name="product">
        /// Product affected by this modifier
        /// </param>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        void AddDemandModifier(float modifier, ProductDefinition product, Region region = null);

        /// <summary>
        /// Get the modifier value to product dispatch price when the product is sold to the State by a Particular Actor.
        /// </summary>
        /// <returns>
        /// Modifier value to apply 
        /// (1 = unchanged, &gt;1 = higher price = more state cash flow, &lt;1 = lower price = less state cash flow).
        /// </returns>
        float GetStateSoldProductsPriceModifier();

        /// <summary>
        /// Get the modifier value to product dispatch price when the product is bought to the State by a Particular Actor.
        /// </summary>
        /// <returns>
        /// Modifier value to apply 
        /// (1 = unchanged, &gt;1 = higher price = more state cash flow, &lt;1 = lower price = less state cash flow).
        /// </returns>
        float GetStateBoughtProductsPriceModifier();
        
        /// <summary>
        /// Get the modifier value to product research speed when the product is discovered research by a Particular Actor.
        /// </summary>
        /// <returns>
        /// Modifier value to apply 
        /// (1 = unchanged, &gt;1 = higher research speed = faster discovery, &lt;1 = lower speed = slower discovery).
        /// </returns>
        float GetResearchSpeedModifier();

        /// <summary>
        /// Get the modifier value to applied to loan interest from a settlement.
        /// </summary>
        /// <returns>
        /// Modifier value to apply 
        /// (1 = unchanged, &gt;1 = more expensive interest, &lt;1 = cheaper interest).
        /// </returns>
        float GetLoanInterestModifier(SettlementBase settlement);
        
        /// <summary>
        /// Adds a modifier value to applied to loan interest from a settlement.
        /// </summary>
        /// <param name="modifier">
        /// Modifier value to apply
        /// (1 = unchanged, &gt;1 = more expensive interest, &lt;1 = cheaper interest)
        /// </param>
        /// <param name="settlement">
        /// Affected settlement.
        /// </param>
        void AddLoanInterestModifier(float modifier, SettlementBase settlement);

        /// <summary>
        /// Gets the modifier value to apply to loan payment.
        /// </summary>
        /// <returns>
        /// Modifier value to apply
        /// (1 = unchanged, &gt;1 = more expensive payment, &lt;1 = cheaper payment).
        /// </returns>
        float GetLoanPaymentModifier(SettlementBase settlement);

        /// <summary>
        /// Adds a modifier value to apply to loan payment.
        /// </summary>
        /// <param name="modifier">
        /// Modifier value to apply
        /// (1 = unchanged, &gt;1 = more expensive payment, &lt;1 = cheaper payment).
        /// </param>
        /// <param name="settlement">
        /// Affected settlement.
        /// </param>
        void AddLoanPaymentModifier(float modifier, SettlementBase settlement);
        
        /// <summary>
        /// Get the modifier value to cost of terraforming when the action is done by a Particular Actor.
        /// </summary>
        /// <param name="region">
        /// Optional region, only effects in given regions are counted.
        /// </param>
        /// /// <returns>
        /// Modifier value to apply
        /// (1 = unchanged, &gt; 1 = more expensive, &lt;1 = cheaper).
        /// </returns>
        float GetTerraformingCostModifier(Region region);
        
        /// <summary>
        /// Get the modifier value to cost of terraforming when the action is done by a Particular Actor.
        /// </summary>
        /// <param name="modifier">
        /// Modifier value to apply
        /// (1 = unchanged, &gt; 1 = more expensive, &lt;1 = cheaper).
        /// </param>
        /// <param name="region">
        /// Affected region.
        /// </param>
        void AddTerraformingCostModifier(float modifier, Region region);

        /// <summary>
        /// Apply world event to actor.
        /// </summary>
        /// <param name="effect">
        /// World Effect to apply.
        /// </param>
        /// <param name="modifier">
        /// Magnitude of world effectm usually around 0.0 - 1.0 unless otherwise specified.
        /// </param>
        void ApplyWorldEventEffect(WorldEventEffect effect, float modifier);
    }
}
