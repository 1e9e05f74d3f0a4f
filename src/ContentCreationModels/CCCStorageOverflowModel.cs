/*
 * Registers StorageOverflow as data-configurable. Validation is told to skip productList, and the
 * empty _LoadData copies nothing.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(StorageOverflow))]
    [CCMValidationSupressMissingFields("productList")]
    public class CCCStorageOverflowModel : ContentCreationComponentModel<StorageOverflow>
    {
        protected override void _LoadData(StorageOverflow component)
        {
        }
    }
}
