/*
 * Tree task that sizes the logistic requests at each zone's last warehouse. It covers both zones
 * of every owned region with ready zones, and skips zones without a warehouse. Amounts come from
 * two sources. One is each producer ingredient whose daily net production in the zone is negative.
 * The other is each active product goal that has a manual slot at that warehouse and whose daily
 * need exceeds the zone's net production. Requests at the endpoint whose product gets no positive
 * amount are cancelled. Positive amounts update an existing request or create one. The task always
 * returns Success.
 */
using BehaviorDesigner.Runtime.Tasks;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [TaskCategory("Rise of Industry")]
    [TaskName("Update Logistic Requests")]
    public class UpdateLogisticRequestsAction : AiPlayerAction
    {
        protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
        {
            UpdateLogisticRequests(state.player, state.productGoals);
            return TaskStatus.Success;
        }

        private void UpdateLogisticRequests(AiPlayer player, ReadOnlyList<AiProductGoal> productGoals)
        {
            foreach(Region region in player.ownedRegions)
            {
                RegionZones zones;
                if(!player.zones.TryGetZonesIfReady(region, out zones))
                {
                    continue;
                }

                UpdateLogisticRequests(player, productGoals, zones.industrialZone);
                UpdateLogisticRequests(player, productGoals, zones.ruralZone);
            }
        }

        private void UpdateLogisticRequests(AiPlayer player, ReadOnlyList<AiProductGoal> productGoals, RegionZone zone)
        {
            ReadOnlyList<Warehouse> warehouses = zone.warehouses;
            if(warehouses.count == 0)
            {
                return;
            }

            // A set, so an ingredient used by several producers is counted once.
            HashSet<ProductDefinition> missingProducts = HashSetPool<ProductDefinition>.Get();
            foreach (RecipeUser user in zone.producers)
            {
                foreach (Product ingredient in user.currentRecipe.ingredients)
                {
                    missingProducts.Add(ingredient.definition);
                }
            }

            var addedProducts = DictionaryPool<ProductDefinition, int>.Get();
            foreach(ProductDefinition missingProduct in missingProducts)
            {
                float missingAmount = zone.GetDailyNetProduction(missingProduct);
                // Only a clear deficit counts; surplus, or zero within Approximately's tolerance,
                // is skipped.
                if(missingAmount > 0f || UnityEngine.Mathf.Approximately(missingAmount, 0f))
                {
                    continue;
                }

                ReadOnlyList<Recipe> recipes = RecipeDatabase.instance.GetRecipes(missingProduct);
                Recipe recipe = recipes[0];

                // Covers the deficit over one run of the product's first recipe; e.g. net
                // production -1.2 per day with a 4-day recipe gives ceil(4.8) = 5.
                addedProducts[missingProduct] = Mathf.CeilToInt(-1f * missingAmount * recipe.gameDays);
            }
            HashSetPool<ProductDefinition>.Return(missingProducts);

            // A goal counts only if this warehouse already has a manual slot for the goal's
            // product and destination.
            ManualDestinationManager manualDestManager = zone.lastWarehouse.building.manualDestinations;
            foreach(AiProductGoal productGoal in productGoals)
            {
                if(!manualDestManager.HasSlot(productGoal.product, productGoal.destination))
                {
                    continue;
                }
                // Starts from any ingredient amount already found for the product, or 0, so both
                // needs add up.
                addedProducts.TryGetValue(productGoal.product, out int quantity);

                // E.g. a need of 3 per day against net production of 1 per day, with a 2-day
                // recipe, adds ceil(2 × 2) = 4.
                float goalMissingAmount = productGoal.GetDailyNeed(player) - zone.GetDailyNetProduction(productGoal.product);
                if(goalMissingAmount < 0f || UnityEngine.Mathf.Approximately(goalMissingAmount, 0f))
                {
                    continue;
                }

                ReadOnlyList<Recipe> recipes = RecipeDatabase.instance.GetRecipes(productGoal.product);
                Recipe recipe = recipes[0];

                quantity += Mathf.CeilToInt(goalMissingAmount * recipe.gameDays);
                addedProducts[productGoal.product] = quantity;
            }

            LogisticNetworkEndpoint endpoint = zone.lastWarehouse.GetComponent<LogisticNetworkEndpoint>();
            List<LogisticRequest> inventoryRequests = player.logisticNetwork.GetRequests(null);
            foreach (LogisticRequest inventoryRequest in inventoryRequests)
            {
                // Only requests placed at this zone's warehouse endpoint are considered.
                if (!object.ReferenceEquals(inventoryRequest.endpoint, endpoint))
                {
                    continue;
                }
                if(!addedProducts.TryGetValue(inventoryRequest.product, out int quantity))
                {
                    quantity = 0;
                }

                // Requests for products with no positive amount are cancelled rather than set to
                // zero.
                if(quantity <= 0)
                {
                    inventoryRequest.Cancel();
                }
            }
            ListPool<LogisticRequest>.Return(inventoryRequests);

            foreach (KeyValuePair<ProductDefinition, int> pair in addedProducts)
            {
                ProductDefinition product = pair.Key;
                int quantity = pair.Value;
                if (quantity > 0)
                {
                    AddOrUpdateLogisticRequest(player, endpoint, product, quantity);
                }
            }

            DictionaryPool<ProductDefinition, int>.Return(addedProducts);
        }

        /// <summary>
        /// Overwrites the amount of a request already at this endpoint instead of adding a second
        /// one; otherwise asks the endpoint for a new request.
        /// </summary>
        private void AddOrUpdateLogisticRequest(AiPlayer player, LogisticNetworkEndpoint endpoint, ProductDefinition product, int amount)
        {
            LogisticRequest request;
            if (TryGetLogisticRequest(player, endpoint, product, out request))
            {
                request.requestedAmount = amount;
            }
            else
            {
                endpoint.MakeRequest(product, amount);
            }
        }

        /// <summary>
        /// Searches the product's requests for one at this endpoint and returns the pooled list on
        /// both paths. On failure, request holds the last entry checked, or null for an empty list,
        /// so callers must test the return value.
        /// </summary>
        private bool TryGetLogisticRequest(AiPlayer player, LogisticNetworkEndpoint endpoint, ProductDefinition product, out LogisticRequest request)
        {
            request = null;
            List<LogisticRequest> requests = player.logisticNetwork.GetRequests(product);
            for (int i = 0; i < requests.Count; i++)
            {
                request = requests[i];
                if (object.ReferenceEquals(request.endpoint, endpoint))
                {
                    ListPool<LogisticRequest>.Return(requests);
                    return true;
                }
            }

            ListPool<LogisticRequest>.Return(requests);
            return false;
        }
    }
}
