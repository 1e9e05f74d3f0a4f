/*
 * Tutorial step that starts the advancement of a named settlement when activated, and then
 * completes on the first poll.
 */
using System.Linq;

namespace ProjectAutomata {
    [TutorialObjectiveName("Force Growth Contract")]
    public class ForceGrowthContractTutorialObjective : TutorialObjective {
        public override bool pollingEnabled => true;
        
        public string settlementName;

        public override void OnActivated() {
            base.OnActivated();

            // Linq First throws if no settlement has this name. The advancement is started for the
            // owner of the permit for the settlement's region.
            var settlement = SettlementManager.instance.settlements.First(x => x.settlementName == settlementName);
            settlement.advancement.StartAdvancement(PermitManager.instance.GetPermitOwner(settlement.region));
        }

        public override bool PollObjectiveCompleted() {
            return true;
        }
    }
}
