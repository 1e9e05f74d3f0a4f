/*
 * At each month end, checks whether the actor's balance is negative. If it is, this sets the
 * bankruptcy stat, dispatches a BankruptEvent and auctions the actor's buildings and full-permit
 * regions through the configured auction definition. For an AI rival, the HQ is first demolished
 * and taken out of its building list, and the rival is removed from the AI player manager before
 * the assets are gathered. No check is subscribed during a tutorial, when the scenario turns
 * bankruptcy off, or for actors with infinite money.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BankruptcyAgent : ActorComponent
    {
        public Stat bankruptcyStat;

        [GameDataObjectProperty(typeof(AuctionDefinition))]
        public AuctionDefinition assetsAuction;

        void StartBankruptcyAuction()
        {
            // Without an auction definition, only the stat and the event happen; an AI rival is
            // not removed either.
            if (assetsAuction != null)
            {
                if (actor is AiPlayer aiPlayer)
                {
                    if (aiPlayer.hqBuilt)
                    {
                        // The HQ leaves the building list before AddBuildings runs, so it is not
                        // part of the auction.
                        aiPlayer.buildings.Remove(aiPlayer.hq);
                        aiPlayer.hq.OnDemolish(actor);
                    }

                    ManagerBehaviour<AiPlayerManager>.instance.RemovePlayer(aiPlayer);
                }

                BankruptcyRewardGenerator generator = assetsAuction.GetRewardGenerator<BankruptcyRewardGenerator>();
                // The generator is a shared asset, so the reset clears the previous auction's
                // buildings and regions. SetAuctioner replaces the earlier auctioner.
                generator.ResetGenerator();
                generator.AddBuildings(actor.buildings);
                generator.SetAuctioner(actor);
                foreach (Region region in ManagerBehaviour<RegionManager>.instance.regions)
                {
                    // Only regions where the actor holds the full permit are auctioned.
                    if (ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(actor, region, ManagerBehaviour<PermitManager>.instance.fullPermit))
                    {
                        generator.AddRegion(region);
                    }
                }
                // The auction starts at once if the manager is idle; otherwise it waits in the
                // queue.
                ManagerBehaviour<AuctionsManager>.instance.EnqueueAuction(assetsAuction.GenerateAuction(actor, generator.GenerateReward()));
            }
        }

        private void OnMonthEnd(GameDate gd)
        {
            if (ManagerBehaviour<MoneyManager>.instance.GetBalance(actor.Get<IMoneyAgent>()) < 0)
            {
                bankruptcyStat?.SetValue(1);
                ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new BankruptEvent
                {
                    actor = actor
                });
                StartBankruptcyAuction();
            }
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);

            IMoneyAgent moneyAgent = actor.Get<IMoneyAgent>();

            // When the scenario parameters are null, the comparison gives null rather than false,
            // so bankruptcy stays enabled.
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive || ManagerBehaviour<ScenarioManager>.instance.scenarioParameters?.bankruptcy == false || moneyAgent.infiniteMoney)
            {
                return;
            }

            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        }

        /// <summary>
        /// A bankrupt rival is killed once its assets are sold, so its month-end check goes with it.
        /// </summary>
        private void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
            }
        }
    }
}
