/*
 * Configures a RecipeWarehouseClient with cycle bounds and a cycle count, after the shared
 * transport-manager fields are set.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [CCMValidationSupressMissingFields("warehouse", "warehousesInRange")]
    [ContentCreationComponentModel(componentType = typeof(RecipeWarehouseClient))]
    public class CCCRecipeWarehouseClientModel : CCCTransportManagerUserModel<RecipeWarehouseClient>
    {
        public int cyclesMin, cyclesMax;
        public int cycles;

        protected override void _LoadData(RecipeWarehouseClient component)
        {
            // Sets the error types and payment handler before the cycle values.
            base._LoadData(component);

            // The minimum and maximum are copied as given, with no check that cyclesMin is not
            // above cyclesMax.
            component.cyclesMax = cyclesMax;
            component.cyclesMin = cyclesMin;

            component.cycles = cycles;
        }
    }
}
