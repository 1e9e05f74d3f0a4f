/*
 * Tutorial step that ends the current auction when activated, passing claimReward on, and then
 * completes on the first poll.
 */
namespace ProjectAutomata {
    [TutorialObjectiveName("End Current Auction")]
    public class EndCurrentAuctionTutorialObjective : TutorialObjective {
        public override bool pollingEnabled => true;

        public bool claimReward = true;

        public override void OnActivated() {
            base.OnActivated();
            AuctionsManager.instance.EndCurrentAuction(claimReward);
        }

        public override bool PollObjectiveCompleted() {
            return true;
        }
    }
}
