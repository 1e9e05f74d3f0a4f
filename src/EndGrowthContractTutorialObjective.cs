/*
 * Tutorial step that completes on the first poll. On activation it looks up the first settlement
 * whose name equals settlementName; Linq First throws if no settlement matches.
 */
using System.Linq;

namespace ProjectAutomata {
    [TutorialObjectiveName("End Growth Contract (Invest)")]
    public class EndGrowthContractTutorialObjective : TutorialObjective {
        public override bool pollingEnabled => true;

        public string settlementName;

        public override void OnActivated() {
            base.OnActivated();

            var settlement = SettlementManager.instance.settlements.First(x => x.settlementName == settlementName);
        }

        public override bool PollObjectiveCompleted() {
            return true;
        }
    }
}
