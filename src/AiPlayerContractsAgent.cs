/*
 * When an AI rival accepts a contract, this turns off the user-enabled flag on each of its recipe
 * buildings whose current recipe uses the contracted product. When the contract completes, it
 * turns those buildings back on and clears any warehouse manual destinations that send that
 * product to the contract target. Both steps run before the base agent handles the event.
 */
namespace ProjectAutomata
{
    public class AiPlayerContractsAgent : ContractsAgent
    {
        protected override void OnContractAccepted(Contract contract)
        {
            SetRecipeUsersState(contract.product, false);
            base.OnContractAccepted(contract);
        }

        protected override void OnContractCompleted(Contract contract)
        {
            SetRecipeUsersState(contract.product, true);
            ClearContractDestinations(contract);
            base.OnContractCompleted(contract);
        }

        /// <summary>
        /// Ingredients are matched to the product by reference. The break means a recipe that lists
        /// the product twice still sets the flag only once. Re-enabling on completion turns on
        /// every matching building, including any the user had switched off before the contract was
        /// accepted.
        /// </summary>
        private void SetRecipeUsersState(ProductDefinition product, bool state)
        {
            foreach (var recipeUser in actor.buildings.recipeUsers)
            {
                foreach (Product ingredient in recipeUser.currentRecipe.ingredients)
                {
                    if (ReferenceEquals(ingredient.definition, product))
                    {
                        recipeUser.building.SetStateFlag(BuildingStateFlags.UserEnabled, state);
                        break;
                    }
                }
            }
        }

        private void ClearContractDestinations(Contract contract)
        {
            // This is a direct cast, so an actor that is not an AiPlayer throws
            // InvalidCastException here.
            var aiPlayer = (AiPlayer) actor;
            foreach (Region region in aiPlayer.ownedRegions)
            {
                // Regions whose zones are not ready yet are skipped, so their warehouses keep
                // their slots.
                if (!aiPlayer.zones.TryGetZonesIfReady(region, out var zones))
                {
                    continue;
                }
                ClearContractDestinations(contract, zones.industrialZone);
                ClearContractDestinations(contract, zones.ruralZone);
            }
        }

        private void ClearContractDestinations(Contract contract, RegionZone zone)
        {
            foreach (var warehouse in zone.warehouses)
            {
                var manager = warehouse.GetComponent<ManualDestinationManager>();
                // The loop runs from the end, so indices stay valid if clearing a slot removes it
                // from slots.
                for (int i = manager.slots.Count - 1; i >= 0; i--)
                {
                    ManualDestinationSlot slot = manager.slots[i];
                    // A slot is cleared only when both the product and the destination match the
                    // contract's product and target logistics by reference.
                    if (ReferenceEquals(slot.product, contract.product) && ReferenceEquals(slot.destination, contract.target.logistics))
                    {
                        slot.Clear(true);
                    }
                }
            }
        }
    }
}
