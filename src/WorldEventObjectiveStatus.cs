/*
 * View models that turn a dynamic event's objective checker into a status line for the UI, with
 * one subclass per checker kind. Each subclass gets its checker by casting the event's
 * objectiveChecker and shows an empty string when the cast fails. CreateViewModels chooses which
 * subclasses apply to an event. It makes one settlement-delivery view model per product target and
 * one view model for each other checker kind that matches.
 */
using System.Collections.Generic;
using System.Text;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
public class WorldEventObjectiveStatusBuildingEfficiency : WorldEventObjectiveStatusViewModelBase
{
    public WorldEventObjectiveStatusBuildingEfficiency(DynamicWorldEvent worldEvent ) : base(worldEvent)
    {

    }

    public override string currentStatus {
        get
        {
            if (checker == null)
            {
                return string.Empty;
            }

            var building = checker.SelectedPrefab(worldEvent);
            var buildingsLeft = checker.RemainingBuildingsCount(worldEvent);
            // Displays the building name, a dash, and the number of buildings still remaining.
            var detailsString = $"{building.buildingName} - {buildingsLeft}";

            return checker.GetFullStatusString(detailsString);
        }
    }

    public WorldEventObjectiveCheckerBuildingEfficiency checker =>
        GetChecker<WorldEventObjectiveCheckerBuildingEfficiency>();
}

public class WorldEventObjectiveStatusProductGeneration : WorldEventObjectiveStatusViewModelBase
{
    private StringBuilder _statusDetailsBuilder = new StringBuilder();

    public WorldEventObjectiveStatusProductGeneration(DynamicWorldEvent worldEvent ) : base(worldEvent)
    {

    }

    public override string currentStatus {
        get
        {
            if (checker == null)
            {
                return string.Empty;
            }

            // The builder is reused between reads, so it must be cleared before use.
            _statusDetailsBuilder.Clear();

            var targets = worldEvent.GetObjective<ProductGenerationDynamicEventObjective>().productTargets;
            for (int i = 0; i < targets.Length; i++)
            {
                var target = targets[i];
                var amount = checker.GetGeneratedProduct(worldEvent, target);
                // Each target reads "name - generated / required". Targets are separated by a
                // single space, with no space after the last one.
                _statusDetailsBuilder.Append(target.targetName);
                _statusDetailsBuilder.Append($" - {amount} / {target.amount}");
                if (i < targets.Length - 1)
                {
                    _statusDetailsBuilder.Append(" ");
                }
            }

            return checker.GetFullStatusString(_statusDetailsBuilder.ToString());
        }
    }

    public WorldEventObjectiveCheckerProductGeneration checker =>
        GetChecker<WorldEventObjectiveCheckerProductGeneration>();
}

public class WorldEventObjectiveStatusResearch : WorldEventObjectiveStatusViewModelBase
{
    public WorldEventObjectiveStatusResearch(DynamicWorldEvent worldEvent ) : base(worldEvent)
    {

    }

    public override string currentStatus {
        get
        {
            if (checker == null)
            {
                return string.Empty;
            }

            var researchCount = checker.GetResearchCount(worldEvent);
            // The required count comes from the event's objective, and only the current count
            // comes from the checker.
            var researchRequirement = worldEvent.GetObjective<ResearchDynamicEventObjective>().target.amount;
            var detailsString = $"{researchCount} / {researchRequirement}";

            return checker.GetFullStatusString(detailsString);
        }
    }

    public WorldEventObjectiveCheckerResearch checker =>
        GetChecker<WorldEventObjectiveCheckerResearch>();
}

public class WorldEventObjectiveStatusSettlementDelivery : WorldEventObjectiveStatusViewModelBase
{
    /// <summary>
    /// Set through SetProductTarget after construction. Until it is set, the status is empty.
    /// </summary>
    private ObjectiveProductTarget _productTarget = null;
    private StringBuilder _statusDetailsBuilder = new StringBuilder();

    public WorldEventObjectiveStatusSettlementDelivery(DynamicWorldEvent worldEvent ) : base(worldEvent)
    {

    }

    public void SetProductTarget(ObjectiveProductTarget productTarget)
    {
        _productTarget = productTarget;
    }

    public override string currentStatus {
        get
        {
            if (checker == null || _productTarget == null)
            {
                return string.Empty;
            }

            // The checker returns 0 when it has no tracked entry for this event or target.
            var deliveries = checker.GetDeliveries(_worldEvent, _productTarget);
            _statusDetailsBuilder.Clear();
            _statusDetailsBuilder.Append(_productTarget.targetName);
            _statusDetailsBuilder.Append($" - {deliveries} / {_productTarget.amount}");

            return checker.GetFullStatusString(_statusDetailsBuilder.ToString());
        }
    }

    public WorldEventObjectiveCheckerSettlementDelivery checker =>
        GetChecker<WorldEventObjectiveCheckerSettlementDelivery>();
}

public abstract class WorldEventObjectiveStatusViewModelBase
{
    protected DynamicWorldEvent _worldEvent;

    public WorldEventObjectiveStatusViewModelBase(DynamicWorldEvent worldEvent)
    {
        _worldEvent = worldEvent;
    }

    public abstract string currentStatus { get; }

    public float timeProgress
    {
        get
        {
            // Fraction of the time used up: 15 days remaining out of 60 gives 1 - 0.25 = 0.75.
            return 1f - _worldEvent.duration / (float)_worldEvent.GetData<DynamicWorldEventData>().durationInDays;
        }
    }

    public DynamicWorldEvent worldEvent => _worldEvent;

    protected T GetChecker<T>() where T : WorldEventObjectiveCheckerBase
    {
        // The as cast gives null when the checker is of another kind, and each status getter then
        // returns an empty string.
        return _worldEvent.objectiveChecker as T;
    }

    public static void CreateViewModels(
        DynamicWorldEvent worldEvent,
        ref List<WorldEventObjectiveStatusViewModelBase> list)
    {
        // A null list is created on the spot. Existing entries are kept, and new view models are
        // appended after them.
        if (list == null)
        {
            list = new List<WorldEventObjectiveStatusViewModelBase>();
        }

        // Each view model shows only its own product target, so there is one per target.
        if (worldEvent.objectiveChecker is WorldEventObjectiveCheckerSettlementDelivery)
        {
            var objective = worldEvent.GetObjective<SettlementDeliveryDynamicEventObjective>();
            var targets = objective.productTargets;
            foreach (var target in targets)
            {
                var vm = new WorldEventObjectiveStatusSettlementDelivery(worldEvent);
                vm.SetProductTarget(target);
                list.Add(vm);
            }
        }
        
        // The checks are independent, so every matching kind adds its own view model.
        if (worldEvent.objectiveChecker is WorldEventObjectiveCheckerProductGeneration)
        {
            list.Add(new WorldEventObjectiveStatusProductGeneration(worldEvent));
        }

        if (worldEvent.objectiveChecker is WorldEventObjectiveCheckerBuildingEfficiency)
        {
            list.Add(new WorldEventObjectiveStatusBuildingEfficiency(worldEvent));
        }
        
        if (worldEvent.objectiveChecker is WorldEventObjectiveCheckerResearch)
        {
            list.Add(new WorldEventObjectiveStatusResearch(worldEvent));
        }
    }
}
}
