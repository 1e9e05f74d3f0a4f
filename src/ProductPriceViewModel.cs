/*
 * Holds price data for one product and caches its display strings, which are recomputed only when
 * price or modifier is set, so reading them costs nothing extra.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    public class ProductPriceViewModel
    {
        private float _price;
        private string _priceString;
        
        private float _priceModifier;
        private string _priceModifierString;

        public ProductDefinition product { get; set; }

        /// <summary>
        /// Unity's bool test on product gives an empty name when no product is assigned.
        /// </summary>
        public string productName => product ? product.productName : string.Empty;

        public float price
        {
            get => _price;
            set
            {
                _price = value;
                _priceString = Currency.ToString(_price);
            }
        }

        public string priceString => _priceString;

        public float priceModifier
        {
            get => _priceModifier;
            set
            {
                _priceModifier = value;
                // The modifier is relative, so 0.15 shows as 115% and -0.2 shows as 80%.
                _priceModifierString = $"{(1 + _priceModifier) * 100:0}%";
            }
        }
        
        public string priceModifierString => _priceModifierString;

        public PriceTrend trend { get; set; }

        public bool positiveTrend => trend == PriceTrend.GOING_UP;
        public bool negativeTrend => trend == PriceTrend.GOING_DOWN;
    }
}
