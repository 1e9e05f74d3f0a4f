/*
 * Product category that adds price and growth multipliers, both defaulting to 1, on top of the
 * base category data.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Rise of Industry/Category/Product Category")]
    public class ProductCategory : DataCategory
    {
        [Header("Product Category")]
        public float priceMultiplier = 1f;
        public float growthMultiplier = 1f;
    }
}
