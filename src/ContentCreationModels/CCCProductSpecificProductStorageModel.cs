/*
 * Copies the slot count for a ProductSpecificProductStorage component straight from the data, with
 * no range check.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(ProductSpecificProductStorage))]
    public class CCCProductSpecificProductStorageModel : ContentCreationComponentModel<ProductSpecificProductStorage>
    {
        public int slots;

        protected override void _LoadData(ProductSpecificProductStorage component)
        {
            component.slots = slots;
        }
    }
}
