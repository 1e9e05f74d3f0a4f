/*
 * Implements the modifier interface as a no-op. Every getter returns 1, the neutral multiplier
 * that ActorModifiers yields for a zero offset. Every add method and ApplyWorldEventEffect discard
 * their input. No state is kept, so repeated adds never accumulate, and actors using this
 * component are unaffected by world events and other modifier sources.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class DummyActorModifiers : ActorComponent, IActorModifiers
    {
        /// <summary>
        /// Returns 1, so recipe time is left unscaled whatever the region or recipe.
        /// </summary>
        public float GetRecipeTimeModifier(Region region, Recipe recipe)
        {
            return 1f;
        }
        
        public float GetProductionEfficiencyModifier(Building building)
        {
            return 1f;
        }
        
        public float GetProductPriceModifier(ProductDefinition product, Region region = null)
        {
            return 1f;
        }

        /// <summary>
        /// Discards the offset, so a later GetProductPriceModifier still returns 1.
        /// </summary>
        public void AddProductPriceModifier(float modifier, ProductDefinition product, Region region = null)
        {
        }
        
        public float GetUpkeepModifier(Building building)
        {
            return 1f;
        }
        
        public void AddUpkeepModifier(float modifier, Building prefab, Region region = null)
        {
        }

        public float GetVehicleDispatchCostModifier(NetworkManager network, Region region = null)
        {
            return 1f;
        }
        
        public void AddVehicleDispatchCostModifier(float modifier, NetworkManager network, Region region = null)
        {
        }
        
        public float GetVehicleSpeedModifier(NetworkManager network, Region region = null)
        {
            return 1f;
        }

        public void AddVehicleSpeedModifier(float modifier, NetworkManager network, Region region = null)
        {
        }
        
        public float GetBuildingCostModifier(Building building, Region region = null)
        {
            return 1f;
        }
        
        public void AddBuildingCostModifier(float modifier, Building prefab, Region region = null)
        {
        }

        public float GetDemandModifier(ProductDefinition product, Region region = null)
        {
            return 1f;
        }
        
        public void AddDemandModifier(float modifier, ProductDefinition product, Region region = null)
        {
        }

        /// <summary>
        /// Matches ActorModifiers at a zero offset, where Max(1 + 0, 0) is 1.
        /// </summary>
        public float GetStateSoldProductsPriceModifier()
        {
            return 1f;
        }

        public float GetStateBoughtProductsPriceModifier()
        {
            return 1f;
        }

        public float GetLoanInterestModifier(SettlementBase settlement)
        {
            return 1f;
        }
        
        public void AddLoanInterestModifier(float modifier, SettlementBase settlement)
        {
        }
        
        public float GetLoanPaymentModifier(SettlementBase settlement)
        {
            return 1f;
        }
        
        public void AddLoanPaymentModifier(float modifier, SettlementBase settlement)
        {
        }

        public float GetTerraformingCostModifier(Region region)
        {
            return 1f;
        }

        public void AddTerraformingCostModifier(float modifier, Region region)
        {
        }

        /// <summary>
        /// Ignores the effect entirely, including its type, so no effect type ever throws here.
        /// </summary>
        public void ApplyWorldEventEffect(WorldEventEffect effect, float modifier)
        {
        }

        public float GetResearchSpeedModifier()
        {
            return 1f;
        }
    }
}
