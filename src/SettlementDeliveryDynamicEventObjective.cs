/*
 * Defines a product-target objective tied to the event region's settlement. Its description fills
 * "%s" with the settlement name as well as the product list. The targeted building is the region's
 * regional building. Needed amounts come from the event's settlement delivery checker.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Project Automata/Settlement Delivery World Event Objective")]
    [SavegameGameDataObject(gameDataType = "dynamicEventObjectives")]
    public class SettlementDeliveryDynamicEventObjective : ProductTargetDynamicEventObjective, ITargetedObjective
    {
        private const string SETTLEMENT_FORMAT_PARAM = "%s";

        public override string Description(DynamicWorldEvent dynamicEvent)
        {
            return descriptionText
                .Replace(SETTLEMENT_FORMAT_PARAM, dynamicEvent.region.settlement.settlementName)
                .Replace(PRODUCTS_FORMAT_PARAM, GenerateProductList());
        }

        public Building GetTargetBuilding(DynamicWorldEvent dynamicWorldEvent)
        {
            return dynamicWorldEvent.region.regionalBuilding;
        }

        public override int NeededProduct(DynamicWorldEvent dynamicWorldEvent, ProductDefinition definition)
        {
            // The result is 0 when the event's checker is missing or is some other checker type.
            return (dynamicWorldEvent.objectiveChecker as WorldEventObjectiveCheckerSettlementDelivery)?.NeededProductAmount(dynamicWorldEvent, definition) ?? 0;
        }
    }
}
