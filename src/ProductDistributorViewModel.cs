/*
 * Builds the dispatch rows for a product distributor panel, listing either sources whose recipe
 * results the distributor handles or targets whose ingredients it handles, among recipe users
 * within range. Every read of dispatches or slotCount rebuilds the list, reusing existing
 * DispatchViewModel objects by position and trimming the surplus.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ProjectAutomata;

public class ProductDistributorViewModel: BuildingPanelModuleViewModel<ProductDistributor>
{
    public enum ContentType
    {
        SOURCES,
        TARGETS
    }

    public ContentType contentType;

    List<DispatchViewModel> _dispatches = new();

    public bool showSources => contentType == ContentType.SOURCES;
    public bool showTargets => !showSources;

    /// <summary>
    /// Reading the count triggers a full rebuild.
    /// </summary>
    public int slotCount => dispatches.Count;
    public List<DispatchViewModel> dispatches => UpdateDispatches();

    List<DispatchViewModel> UpdateDispatches()
    {
        var distributor = moduleTarget;

        var dependents = contentType == ContentType.SOURCES
            ? distributor.GetSourcesWithinRange()
            : distributor.GetTargetsWithinRange();

        // Drops rows whose target building's RecipeUser is no longer in range before the remaining
        // rows are overwritten by position.
        for (int index = _dispatches.Count - 1; index >= 0; index--)
        {
            var dispatch = _dispatches[index];
            if (!dependents.Contains(dispatch.targetBuilding.GetComponent<RecipeUser>()))
                _dispatches.RemoveAt(index);
        }

        int rowIndex = 0;
        for (int clientIndex = 0; clientIndex < dependents.Count; clientIndex++)
        {
            var recipeUser = dependents[clientIndex];
            // Clients without a current recipe contribute no rows.
            if (recipeUser.currentRecipe == null)
                continue;
            var productList = contentType == ContentType.SOURCES
                ? recipeUser.currentRecipe.result
                : recipeUser.currentRecipe.ingredients;

            foreach (var operationProduct in productList)
            {
                var product = operationProduct.definition;
                if (!distributor.distributedProducts.Contains(product))
                    continue;

                DispatchViewModel model;
                // Rows are reused in order, one per shown client product.
                if (rowIndex < _dispatches.Count)
                {
                    model = _dispatches[rowIndex];
                }
                else
                {
                    model = new();
                    _dispatches.Add(model);
                }

                var amount = operationProduct.amount;
                // Per-batch amount is scaled by module count, so 2 units per batch on an owner
                // with 3 modules shows 6.
                if (recipeUser.building.moduleOwner)
                    amount *= recipeUser.building.moduleOwner.moduleCount;

                model.SetTarget(recipeUser.building);
                model.product = product;
                model.estimatedAmount = amount;
                model.estimatedDays = Mathf.RoundToInt(recipeUser.currentRecipe.gameDays);
                model.distance = Mathf.RoundToInt((float) Tile.Distance(distributor.transform.position, recipeUser.transform.position));
                // For sources the destination is the distributor's own building; for targets it is
                // the client being supplied.
                model.destination = contentType == ContentType.SOURCES
                    ? building
                    : recipeUser.building;
                rowIndex++;
            }
        }

        // Removes rows left over from a previous, longer build.
        if (rowIndex < _dispatches.Count)
            _dispatches.RemoveRange(rowIndex, _dispatches.Count - rowIndex);

        // The dependents list goes back to the pool here and must not be used afterwards.
        ListPool<RecipeUser>.Return(dependents);
        return _dispatches;
    }
}
