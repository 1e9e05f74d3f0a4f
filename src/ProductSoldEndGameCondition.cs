/*
 * Ends the game once the local player's sales of one product, summed over every shop in every
 * settlement that sells it within checkPeriod, reach the target amount. The description template
 * has %p replaced by the product name and %a by the amount.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Product Sold Condition", menuName = "Rise of Industry/End Game/Product Realized Condition")]
    public class ProductSoldEndGameCondition : EndGameCondition
    {
        private const string PRODUCT_FORMAT_PARAM = "%p";
        private const string AMOUNT_FORMAT_PARAM = "%a";

        [GameDataObjectProperty(typeof(ProductDefinition))]
        public ProductDefinition product;
        public GamePeriod checkPeriod;

        public int amount = 1;

        [TextArea(3, 10)]
        [Tooltip("Description- " + PRODUCT_FORMAT_PARAM + ": Product Name- " + AMOUNT_FORMAT_PARAM + ": Product Amount")]
        public string description;

        private string _description;

        /// <summary>
        /// Rescans every settlement and shop on each check; with amount 100 and two shops reporting
        /// 60 and 45, the total of 105 meets the goal.
        /// </summary>
        public override bool Check()
        {
            var delivered = 0;
            foreach(var s in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                foreach(var shop in s.buildings.shops)
                {
                    if(shop.sold.Contains(product))
                    {
                        delivered += shop.GetSoldCount(Player.localPlayer, product, checkPeriod);
                    }
                }
            }
            return delivered >= amount;
        }

        public override string GetDescription()
        {
            // Builds the text once and caches it; "Sell %a %p" with amount 50 becomes "Sell 50"
            // plus the product name. An empty template leaves the cache empty, so the build is
            // retried on each call.
            if (string.IsNullOrEmpty(_description))
            {
                _description = description.Replace(PRODUCT_FORMAT_PARAM, product.productName)
                    .Replace(AMOUNT_FORMAT_PARAM, amount.ToString());
            }
            return _description;
        }

    }
}
