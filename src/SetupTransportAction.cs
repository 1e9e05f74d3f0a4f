/*
 * Behaviour tree task that sets up deliveries for the building just built, taken from the
 * lastBuilt and lastBuiltZone shared variables. Buildings without a recipe user finish at once,
 * whether or not they have a module. For a recipe user, the zone's last warehouse is used. Inside
 * its range, a building that is a warehouse client is bound to it for one cycle. Outside it, only
 * gatherer buildings are handled: automatic warehouse delivery is turned off and each recipe
 * result gets a manual slot pointing at the warehouse. The task returns Success on every path.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace ProjectAutomata
{
    [TaskCategory("Rise of Industry")]
    [TaskName("Setup Transport")]
    public class SetupTransportAction : AiPlayerAction
    {
        public BuildingCategory gathererCategory;
        public SharedAiProductGoal productGoal;
        public SharedRegionZone productionZone;
        public SharedBuilding lastBuilt;
        public SharedRegionZone lastBuiltZone;

        protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
        {
            Building building = lastBuilt.Value;
            if (object.ReferenceEquals(building.recipeUser, null) && object.ReferenceEquals(building.module, null))
            {
                return TaskStatus.Success;
            }

            Warehouse warehouse = lastBuiltZone.Value.lastWarehouse;
            if (!object.ReferenceEquals(building.recipeUser, null))
            {
                Recipe recipe = building.recipeUser.currentRecipe;
                SetupManualDestinationsAndAwh(warehouse, recipe);
            }

            return TaskStatus.Success;
        }

        private void SetupManualDestinationsAndAwh(Warehouse warehouse, Recipe recipe)
        {
            Building building = lastBuilt.Value;
            if (!warehouse.IsWithinRange(building.tile))
            {
                if (!building.category.IsInCategory(gathererCategory))
                {
                    // Non-gatherers out of range are only logged and left unchanged.
                    UnityEngine.Debug.LogError($"Built '{building.buildingName}' outside of warehouse range!");
                    return;
                }

                // Clears just the AUTO_WH bit; the building's other logistics options stay set.
                building.logistics.options &= ~LogisticsUserOptions.AUTO_WH;
                ManualDestinationManager manualDestinationManager = building.GetComponent<ManualDestinationManager>();
                foreach (Product result in recipe.result)
                {
                    // One slot per recipe result, each taken as a slot without a destination or
                    // newly added.
                    ManualDestinationSlot slot = manualDestinationManager.GetOrAddSlotWithoutDestination();
                    slot.product = result.definition;
                    slot.destination = warehouse.logistics;
                }
            }
            else
            {
                IWarehouseClient warehouseClient = building.GetComponent<IWarehouseClient>();
                // Buildings with no warehouse-client component are left unchanged.
                if (!object.ReferenceEquals(warehouseClient, null))
                {
                    warehouseClient.cycles = 1;
                    warehouseClient.warehouse = warehouse;
                }
            }
        }
    }
}
