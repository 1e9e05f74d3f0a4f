/*
 * Tutorial step that, on activation, asks the first AI player's auction agent to place a bid, and
 * then completes on the first poll.
 */
namespace ProjectAutomata {
    [TutorialObjectiveName("Force AI Bid")]
    public class ForceAiBidTutorialObjective : TutorialObjective {
        public override bool pollingEnabled => true;
        
        public bool claimReward = true;

        public override void OnActivated() {
            base.OnActivated();

            var aiPlayers = AiPlayerManager.instance.aiPlayers;
            // With no AI players nothing is done; a player without an auctions agent is skipped by
            // the null-conditional call.
            if (aiPlayers.count == 0) {
                return;
            }

            var aiPlayer = AiPlayerManager.instance.aiPlayers[0];
            var auctionAgent = aiPlayer.Get<IAuctionsAgent>();
            auctionAgent?.MakeBid();
        }

        public override bool PollObjectiveCompleted() {
            return true;
        }
    }
}
