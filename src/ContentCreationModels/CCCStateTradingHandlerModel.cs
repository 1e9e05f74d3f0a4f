/*
 * Configures a StateTradingHandler with starting products and price factors. By default the sale
 * markup is 1.25 and the purchase markdown is 0.75.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(StateTradingHandler))]
    public class CCCStateTradingHandlerModel : ContentCreationComponentModel<StateTradingHandler>
    {
        public CCProductSubModel[] initialProducts;

        public float  saleMarkup = 1.25f;
        public float  purchaseMarkdown = .75f;

        protected override void _LoadData(StateTradingHandler component)
        {
            // Each product sub-model is converted with Get() and wrapped in a ProductList. Select
            // throws ArgumentNullException if initialProducts is null.
            component.initialProducts    = new ProductList(initialProducts.Select(p => p.Get()));
            component.saleMarkup = saleMarkup;
            component.purchaseMarkdown = purchaseMarkdown;
        }
    }
}
