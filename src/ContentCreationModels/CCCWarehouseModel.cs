/*
 * Registers Warehouse as data-configurable. The empty _LoadData sets no fields.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(Warehouse))]
    public class CCCWarehouseModel : ContentCreationComponentModel<Warehouse>
    {
        protected override void _LoadData(Warehouse component)
        {
        }
    }
}
