/*
 * Provides the base for objectives built on product targets, each pairing a display name and
 * amount with a product filter. Description swaps "%p" for one line per target. FilterProduct
 * returns the first target whose filter accepts a product. Subclasses report how much of a product
 * is still needed.
 */
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    public class ObjectiveProductTarget
    {
        public string targetName;
        public int amount;
        public WorldEventProductFilter productFilter;
    }

    public abstract class ProductTargetDynamicEventObjective : DynamicEventObjective
    {

        [TextArea]
        public string descriptionText;

        protected const string PRODUCTS_FORMAT_PARAM = "%p";

        /// <summary>
        /// This builder is kept on the asset and cleared at the start of each GenerateProductList
        /// call, so each result holds only that call's lines.
        /// </summary>
        private StringBuilder _builder = new StringBuilder();

        public ObjectiveProductTarget[] productTargets;

        public override string Description(DynamicWorldEvent dynamicEvent)
        {
            return descriptionText.Replace(PRODUCTS_FORMAT_PARAM, GenerateProductList());
        }

        public abstract int NeededProduct(DynamicWorldEvent dynamicWorldEvent, ProductDefinition definition);

        /// <summary>
        /// Targets are tested in array order, so when two filters accept the same product, the
        /// earlier target is returned. On no match, productTarget is null.
        /// </summary>
        public bool FilterProduct(ProductDefinition definition, out ObjectiveProductTarget productTarget)
        {
            foreach (var target in productTargets)
            {
                if (target.productFilter.FilterProduct(definition))
                {
                    productTarget = target;
                    return true;
                }
            }

            productTarget = null;
            return false;
        }

        protected string GenerateProductList()
        {
            _builder.Clear();
            
            foreach (var target in productTargets)
            {
                // For example, amount 20 and targetName "Planks" append "20 Planks\n". Every line,
                // including the last, ends with a newline.
                _builder.AppendFormat("{0} {1}\n", target.amount, target.targetName);
            }

            return _builder.ToString();
        }
    }
}
