/*
 * Presents one product's statistics for a UI row. Each numeric property asks
 * ProductionStatsTracker afresh on every read, so its value follows whatever time range the
 * tracker was last given; ProductInfoUIView.SetTimeFilter sets that range. The string properties
 * format those numbers as currency, and the color properties map a value's sign to the palette
 * passed in at construction. Nothing is cached, so reading several properties calls the tracker
 * several times. The view only stores index, which the owning collection writes after each sort.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    public class ProductAnalysisView
    {
        /// <summary>
        /// Source of the three sign colors used by GetColorForValue; ProductInfoUIView passes the
        /// same palette object to every view it builds.
        /// </summary>
        private ProductInfoUIView.EntryColorPalette _colorPalette;

        public ProductAnalysisView(ProductDefinition definition, ProductInfoUIView.EntryColorPalette colorPalette)
        {
            this.definition = definition;
            _colorPalette = colorPalette;
        }

        public ProductDefinition definition { get; }
        public string productName
        {
            get
            {
                return definition.productName;
            }
        }

        public SVGImporter.SVGAsset icon
        {
            get
            {
                return definition.svgIcon;
            }
        }

        /// <summary>
        /// Position of this view in the owning collection's current sort order;
        /// ProductAnalysisViewCollection rewrites it after every reorder.
        /// </summary>
        public int index { get; set; }
        /// <summary>
        /// Read live from the tracker on every access, so two reads can differ if the tracker's
        /// range or data changed between them.
        /// </summary>
        public int producedAmount
        {
            get
            {
                return ManagerBehaviour<ProductionStatsTracker>.instance.GetProducedAmount(definition);
            }
        }

        public float productValue
        {
            get
            {
                return ManagerBehaviour<ProductionStatsTracker>.instance.GetProductValue(definition);
            }
        }

        public string productValueString
        {
            get
            {
                return Currency.ToString(productValue, CurrencyFormat.AUTO);
            }
        }

        public float ingredientsValue
        {
            get
            {
                return ManagerBehaviour<ProductionStatsTracker>.instance.GetIngredientsValue(definition);
            }
        }

        public string ingredientsValueString
        {
            get
            {
                return Currency.ToString(ingredientsValue, CurrencyFormat.AUTO);
            }
        }

        public float productionCost
        {
            get
            {
                return ManagerBehaviour<ProductionStatsTracker>.instance.GetProductionCost(definition);
            }
        }

        public string productionCostString
        {
            get
            {
                return Currency.ToString(productionCost, CurrencyFormat.AUTO);
            }
        }

        public float distributionCost
        {
            get
            {
                return ManagerBehaviour<ProductionStatsTracker>.instance.GetDistributionCost(definition);
            }
        }

        public string distributionCostString
        {
            get
            {
                return Currency.ToString(distributionCost, CurrencyFormat.AUTO);
            }
        }

        public float totalCost
        {
            get
            {
                return ManagerBehaviour<ProductionStatsTracker>.instance.GetTotalCost(definition);
            }
        }

        public string totalCostString
        {
            get
            {
                return Currency.ToString(totalCost, CurrencyFormat.AUTO);
            }
        }

        public float profit
        {
            get
            {
                return ManagerBehaviour<ProductionStatsTracker>.instance.GetProfit(definition);
            }
        }

        public string profitString
        {
            get
            {
                return Currency.ToString(profit, CurrencyFormat.AUTO);
            }
        }

        /// <summary>
        /// The color follows the sign of profit, so a loss and a gain of the same size get
        /// different palette entries.
        /// </summary>
        public Color profitColor
        {
            get
            {
                return GetColorForValue(profit);
            }
        }

        public float priceSold
        {
            get
            {
                return ManagerBehaviour<ProductionStatsTracker>.instance.GetPriceSold(definition);
            }
        }

        public string priceSoldString
        {
            get
            {
                return Currency.ToString(priceSold, CurrencyFormat.AUTO);
            }
        }

        /// <summary>
        /// The tracker reports markup as a ratio, and subtracting 1 turns it into the fraction
        /// above or below that ratio: 1.25 becomes 0.25 and 0.8 becomes -0.2. A ratio of about 0
        /// stays 0 instead of becoming -1.
        /// </summary>
        public float markup
        {
            get
            {
                var t = ManagerBehaviour<ProductionStatsTracker>.instance.GetMarkup(definition);
                return Mathf.Approximately(t, 0f) ? (0f) : (t - 1);
            }
        }

        public string markupString
        {
            get
            {
                // Scales to a whole percentage, truncating toward zero, then the three-section
                // format puts a plus sign on positives and shows zero as "0". For example 0.25
                // gives "+25", -0.2 gives "-20", and 0.004 gives 0.4, which truncates to 0 and so
                // shows "0".
                return ((int)(100f * markup)).ToString("+#;-#;0");
            }
        }

        public Color markupColor
        {
            get
            {
                return GetColorForValue(markup);
            }
        }

        /// <summary>
        /// Hands this view's definition to the recipe book so it opens on this product.
        /// </summary>
        public void OpenRecipeBook()
        {
            RecipeBookUI.instance.SelectProduct(definition);
        }

        public void Update(GameDate today)
        {
        }

        /// <summary>
        /// The near-zero check comes before the sign test, so tiny float noise gets the zero color.
        /// Otherwise 12.5 gets the positive color and -3 gets the negative one.
        /// </summary>
        private Color GetColorForValue(float value)
        {
            return Mathf.Approximately(value, 0f) ? (_colorPalette.zeroEntryColor) : (value > 0 ? (_colorPalette.positiveEntryColor) : (_colorPalette.negativeEntryColor));
        }
    }
}
