using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Project Automata/Product Generation World Event Objective")]
    [SavegameGameDataObject(gameDataType = "dynamicEventObjectives")]
    public class ProductGenerationDynamicEventObjective : ProductTargetDynamicEventObjective
    {
          public override int NeededProduct(DynamicWorldEvent dynamicWorldEvent, ProductDefinition definition)
        {
            var amount = 0;

            foreach (var target in productTargets)
            {
                // Sums target minus produced over the targets whose filter accepts the given
                // product; without a generation checker a target adds 0.
                if (target.productFilter.FilterProduct(definition))
                {
                    amount += target.amount - (dynamicWorldEvent.objectiveChecker as WorldEventObjectiveCheckerProductGeneration)?.GetGeneratedProduct(dynamicWorldEvent, target) ?? 0;
                }
            }

            return amount;
        }
    }
}
