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
                // Sums target minus produced over all targets, ignoring the given product; without
                // a generation checker produced counts as 0.
                amount += target.amount - (dynamicWorldEvent.objectiveChecker as WorldEventObjectiveCheckerProductGeneration)?.GetGeneratedProduct(dynamicWorldEvent, target) ?? 0;
            }

            return amount;
        }
    }
}
