/*
 * Tuning asset that decides whether an AI player bids in an auction. ShouldBid returns false when
 * the player already holds the highest bid or a random roll fails bidChance. Otherwise it needs
 * two checks to pass: a bid-side check, which covers affordability for money bids and free
 * capacity for contract bids, and a reward-side check, which covers interest in regions,
 * deliverable contracts and permit effects. An unknown bid controller always fails, and an unknown
 * reward type always passes. GetHesitationTime gives the delay before bidding, in seconds.
 */
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/AuctionsEvaluator")]
    public class AiAuctionsEvaluator : ScriptableObject
    {
        /// <summary>
        /// Random.value must not exceed this, so 0.4 lets evaluation go ahead in about 40% of
        /// calls.
        /// </summary>
        [Range(0f, 1f)]
        public float bidChance = 0.4f;
        /// <summary>
        /// Given in game days and turned into seconds by GetHesitationTime.
        /// </summary>
        public RangedFloat hesitationDaysRange;
        public float minBalance;
        public RangedFloat localPlayerBalanceRange;
        /// <summary>
        /// A contract bid is only placed while the count of active contracts is below this; with 1,
        /// that means only when there are none.
        /// </summary>
        public int maxContracts = 1;
        /// <summary>
        /// The fraction of a contract's daily amount that current production must exceed.
        /// </summary>
        [Range(0f, 1f)]
        public float contractProductionThreshold = 0.8f;
        /// <summary>
        /// nextBid must be strictly greater than this for a contract bid.
        /// </summary>
        public float minContractsPercentage;

        /// <summary>
        /// The effect type that marks a PR and marketing reward as affecting permits.
        /// </summary>
        [GameDataObjectProperty(typeof(GrantPermitPrAndMarketingEventEffectType))]
        public GrantPermitPrAndMarketingEventEffectType permitEffect;

        public float GetHesitationTime()
        {
            // For example, a rolled 2 days with secondsPerDay of 60 gives 120 seconds.
            return hesitationDaysRange.RandomInRange() * TimeManager.instance.secondsPerDay;
        }

        public bool ShouldBid(Auction auction, Bid lastBid, AiPlayer player)
        {
            // The null-conditional makes a missing highest bid compare unequal, so evaluation
            // continues.
            if (auction.highestBid?.bidder == player)
            {
                return false;
            }
            if (Random.value > bidChance)
            {
                return false;
            }

            return EvaluateBid(auction, player) && EvaluateReward(auction, player);
        }

        private bool EvaluateBid(Auction auction, AiPlayer player)
        {
            var controller = auction.bidController;
            var reward = auction.reward;
            var nextBid = auction.nextBid;

            if (controller is MoneyBidController mbc)
            {
                return EvaluateMoneyBid(mbc, reward, nextBid, player);
            }
            
            if (controller is ContractBidController cbc)
            {
                return EvaluateContractBid(nextBid, player);
            }

            return false;
        }

        private bool EvaluateMoneyBid(MoneyBidController bidController, IAuctionReward reward, float nextBid, AiPlayer player)
        {
            // The amount comes from a hypothetical bid by this player at the auction's next bid
            // value.
            var amount = bidController.CalculateAmount(reward, new Bid(player, nextBid));
            var minimumBalance = minBalance;
            var agent = player.Get<AutoBiddingAuctionsAgent>();
            if (agent != null)
            {
                minimumBalance = Mathf.Max(minimumBalance, agent.currentAuctionMoneyThreshold);
            }
            // Bids only if the balance left after the computed amount stays at or above the
            // threshold, the larger of minBalance and the agent's auction money threshold.
            return ManagerBehaviour<MoneyManager>.instance.GetBalance(player.money) - amount >= minimumBalance;
        }

        private bool EvaluateContractBid(float nextBid, AiPlayer player)
        {
            return player.contracts.activeContracts.count < maxContracts
                && nextBid > minContractsPercentage;
        }

        private bool EvaluateReward(Auction auction, AiPlayer player)
        {
            var reward = auction.reward;
            if (reward is AssetsAuctionReward assets)
            {
                return EvaluateAssetsReward(assets, player);
            }
            
            if (reward is ContractAuctionReward contract)
            {
                return EvaluateContractReward(contract, player);
            }

            if (reward is PrAndMarketingAuctionReward pr)
            {
                return EvaluatePrAndMarketingReward(auction, pr, player);
            }

            return true;
        }
        
        private bool EvaluateAssetsReward(AssetsAuctionReward reward, AiPlayer player)
        {
            var agent = player.Get<IExpansionAgent>();
            if (agent == null)
            {
                return false;
            }
            foreach (var region in reward.regions)
            {
                if (agent.IsInterestedIntoRegion(region))
                {
                    return true;
                }
            }
            return false;
        }
        
        private bool EvaluateContractReward(ContractAuctionReward reward, AiPlayer player)
        {
            // Evaluate delivery contracts only
            if (!(reward.contract is DeliveryContract deliveryContract))
            {
                return false;
            }
            // and only if it's in a region we control
            var ownedRegions = player.ownedRegions;
            if (!ownedRegions.Contains(deliveryContract.target.building.region))
            {
                return false;
            }
            // and only if we can accomplish the production goal
            var product = deliveryContract.product;
            if (!IsRecipeUnlocked(player, product))
            {
                return false;
            }
            // For example, 300 units over 10 days is 30 a day; with a threshold of 0.8 the test
            // rejects when production is 24 or less, so production must be above 24.
            var costPerDay = (float)deliveryContract.amount / (float)deliveryContract.duration;
            var productionPerDay = player.zones.GetDailyProduction(product);
            if (costPerDay * contractProductionThreshold >= productionPerDay)
            {
                return false;
            }
            // Most contracts are good, might as well accept them
            return true;
        }
        
        /// <summary>
        /// An actor without a tech tree counts as able to make anything; otherwise at least one
        /// recipe for the product must be unlocked, and a product with no recipes gives false.
        /// </summary>
        private static bool IsRecipeUnlocked(IActor actor, ProductDefinition product)
        {
            if (ReferenceEquals(actor.techTree, null))
            {
                // Not a player, AIs have no tech tree
                return true;
            }
            
            var recipes = RecipeDatabase.instance.GetRecipes(product);
            
            foreach (var recipe in recipes)
            {
                if (actor.techTree.IsRecipeUnlocked(recipe))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Needs a settlement as the auctioner. For each permit effect, the player must be
        /// interested in the region; a modifier above 100 is refused if the permit is already
        /// taken, and one below 100 is refused if it is not taken, while exactly 100 passes. Permit
        /// effects are only looked at when the player has an expansion agent.
        /// </summary>
        private bool EvaluatePrAndMarketingReward(Auction auction, PrAndMarketingAuctionReward reward, AiPlayer player)
        {
            var settlement = auction.auctioner as SettlementBase;
            if (settlement == null)
            {
                return false;
            }
            var hasPermitEffect = false;
            var agent = player.Get<IExpansionAgent>();
            if (agent != null)
            {
                foreach (var effect in reward.rewardEvent.effects)
                {
                    if (effect.type != permitEffect)
                    {
                        continue;
                    }
                    hasPermitEffect = true;
                    
                    var interestedInRegion = agent.IsInterestedIntoRegion(settlement.region);
                    var alreadyHasPermit = PermitManager.instance.IsPermitTaken(settlement.region, null);
                    
                    if (!interestedInRegion)
                    {
                        return false;
                    }
                    if (effect.modifier > 100f && alreadyHasPermit)
                    {
                        return false;
                    }
                    if (effect.modifier < 100f && !alreadyHasPermit)
                    {
                        return false;
                    }
                }
            }
            
            if (hasPermitEffect)
            {
                return true;
            }

            // When no permit effect was found, the reward is wanted only if the region's permit is
            // already taken.
            if (!PermitManager.instance.IsPermitTaken(settlement.region, null))
            {
                return false;
            }
            
            return true;
        }
    }
}
