/*
 * Two kinds of goal. A contract goal takes its need from the player's contract with the
 * destination settlement, and its urgency is always infinite. A shop delivery goal adds up the
 * demand of all the player's shop goals for the same product, turns it into a daily figure scaled
 * by the personality threshold, and sets urgency to that need minus the daily net production.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class AiContractProductGoal : AiProductGoal
    {
        public AiContractProductGoal()
        {
            // Nop
        }

        public AiContractProductGoal(Contract contract)
            : base(contract.product, contract.target.logistics)
        {
            // Nop
        }

        public override bool IsSatisfied(AiPlayer player)
        {
            // Negative infinity is not approximately zero, so a vanished contract never counts as
            // satisfied.
            return Mathf.Approximately(GetDailyNeed(player), 0f);
        }
        
        /// <summary>
        /// Negative infinity when the contract is gone; otherwise outstanding amount per remaining
        /// day, e.g. (100 - 40 - 0) over 12 days is 5 a day.
        /// </summary>
        public override float GetDailyNeed(AiPlayer player)
        {
            var settlement = destination.settlement;
            if (!player.contracts.TryGetContract(product, settlement, out var contract))
            {
                return float.NegativeInfinity;
            }

            // Reserved units count as already covered.
            var remainingAmount = contract.amount - contract.delivered - contract.reserved;
            var remainingDays = GetContractRemainingTime(contract);
            
            return (float) remainingAmount / remainingDays;
        }

        /// <summary>
        /// An advancement contract takes its day count from the accepting AI player's personality;
        /// any other contract type throws.
        /// </summary>
        private int GetContractRemainingTime(Contract contract)
        {
            if (contract is DeliveryContract deliveryContract)
            {
                return deliveryContract.remainingDays;
            }

            if (contract is AdvancementContract)
            {
                var player = (AiPlayer)contract.acceptedActor;
                return player.personality.advancementContractsVirtualRemainingDays;
            }

            throw new InvalidOperationException();
        }
        
        public override float GetUrgency(AiPlayer player)
        {
            // Infinite urgency ranks above every finite shop urgency.
            return Mathf.Infinity;
        }
    }

    [SavegameSpecialSerialized]
    public class AiShopDeliveryProductGoal : AiProductGoal
    {
        private LazyComponentRef<Shop> _shop;

        public AiShopDeliveryProductGoal()
        {
            // Nop
        }

        public AiShopDeliveryProductGoal(ProductDefinition product, Shop shop)
            : base(product, shop.logistics)
        {
            // Nop
        }

        /// <summary>
        /// The shop is resolved lazily from the destination.
        /// </summary>
        public Shop shop => _shop.Get(destination);

        public override bool IsSatisfied(AiPlayer player)
        {
            var urgency = GetUrgency(player);
            // All negatives are roughly equal in urgency
            return urgency < 0f || Mathf.Approximately(urgency, 0f);
        }

        public override float GetDailyNeed(AiPlayer player)
        {
            var state = player.GetState<BehaviourTreeAiPlayerBrainState>();
            
            // Accumulate the demand over all the shop goals of the player for this product
            float totalDemand = 0f;
            // Every shop goal for the same product adds up the same set, so all of them report the
            // same total; products are matched by reference.
            foreach (var goal in state.productGoals)
            {
                if (goal is AiShopDeliveryProductGoal spg
                    && ReferenceEquals(spg.product, product))
                {
                    totalDemand += spg.shop.GetDemand(product, player);
                }
            }

            var growthInterval = destination.settlement.config.growth.consumeProductsInterval;

            // Compute the daily demand
            totalDemand /= growthInterval;
            
            // We satisfy once we have reached a percentage of production
            totalDemand *= player.personality.demandFulfilledThreshold;

            return totalDemand;
        }

        public override float GetUrgency(AiPlayer player)
        {
            var dailyNeed = GetDailyNeed(player);
            var dailyProduction = player.zones.GetDailyNetProduction(product);
            // A need of 9 against a net production of 12 gives -3, which counts as satisfied.
            return dailyNeed - dailyProduction;
        }
    }
}
