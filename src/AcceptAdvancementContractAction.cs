/*
 * For each region the AI player owns whose settlement is advancing, this action picks a random
 * shop the first time it sees the advancement. It then pays out the advancement's contracts either
 * at random, at the personality's payOutAdvancementChance, or whenever the player's regions lack
 * the resources for any contract product.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    [TaskCategory("Rise of Industry")]
    [TaskName("Accept Advancement Contract")]
    public class AcceptAdvancementContractAction : AiPlayerAction
    {
        /// <summary>
        /// Runs on every tick and reports Success whatever happens, so the tree never waits on it.
        /// </summary>
        protected override TaskStatus OnUpdate(BehaviourTreeAiPlayerBrainState state)
        {
            var player = state.player;

            foreach (var region in player.ownedRegions)
            {
                var advancement = region.settlement.advancement;
                if (advancement.isAdvancing)
                {
                    // Choose a shop on the first tick
                    if (ReferenceEquals(advancement.selectedShop, null))
                    {
                        var shop = advancement.possibleShops.RandomItem(false);
                        advancement.SelectShop(shop);

                        // Random.value is compared with a chance in [0, 1], so a chance of 0.1
                        // pays out about one in ten newly selected advancements at once.
                        if (UnityEngine.Random.value < player.personality.payOutAdvancementChance)
                        {
                            // Pay out advancements sometimes
                            PayOutAdvancement(player, advancement);
                            // After a payout the production check is skipped, so it cannot try to
                            // pay out a second time on the same tick.
                            continue;
                        }
                    }

                    // Is the player able to produce the missing products?
                    if (!CanProduceForAdvancement(player, advancement))
                    {
                        PayOutAdvancement(player, advancement);
                    }
                }
            }

            return TaskStatus.Success;
        }

        /// <summary>
        /// True only if the player's zones can source every contract's product, and true as well
        /// when there are no contracts.
        /// </summary>
        private bool CanProduceForAdvancement(AiPlayer player, SettlementAdvancement advancement)
        {
            foreach (var contract in advancement.contracts)
            {
                if (!player.zones.HasRequiredResources(contract.product))
                {
                    return false;
                }
            }
            return true;
        }

        private void PayOutAdvancement(AiPlayer player, SettlementAdvancement advancement)
        {
            // Walks the list from the end, so that if paying out removes the current contract, no
            // later entry is skipped; contracts whose CanPayOut fails are left alone.
            for (int i = advancement.contracts.Count - 1; i >= 0; i -= 1)
            {
                var contract = advancement.contracts[i];

                if (contract.CanPayOut(player))
                {
                    contract.PayOut(player);
                }
            }
        }
    }
}
