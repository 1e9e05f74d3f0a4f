/*
 * Holds one authored product name and quantity pair. Get builds a runtime Product from it,
 * resolving productName to a ProductDefinition through ContentCreationUtil.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
    public class CCProductSubModel
    {
        public string productName;
        public int amount;

        /// <summary>
        /// Creates a new Product on every call, so each list entry that calls it gets its own
        /// instance.
        /// </summary>
        public Product Get()
        {
            var product = new Product();
            product.amount = amount;
            product._definition = ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>(productName);

            return product;
        }
    }
}
