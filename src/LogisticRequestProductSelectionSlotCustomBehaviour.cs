/*
 * Lets a product picker grey out products the logistics endpoint already requests, and gives those
 * entries the configured tooltip instead of the product name.
 */
namespace ProjectAutomata {
    using UnityEngine;
    using UnityEngine.UI;

    [LocalizedType]
    public class LogisticRequestProductSelectionSlotCustomBehaviour : MonoBehaviour, IProductSelectionSlotCustomBehaviour
    {
        [TextArea]
        public string disabledProductTooltip;

        [Header("DEBUG")]
        public LogisticNetworkEndpoint endpoint;

        public string GetTooltip(ProductDefinition product)
        {
            if (!endpoint)
                return string.Empty;
            
            if (endpoint.HasRequestForProduct(product))
                return disabledProductTooltip;
            else
                return product.productName;
        }

        public bool IsEnabled(ProductDefinition product)
        {
            // Without an endpoint, the null bool? falls through ?? to true, so every product stays
            // enabled.
            return !endpoint?.HasRequestForProduct(product) ?? true;
        }
    }
}
