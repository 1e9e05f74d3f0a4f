/*
 * Tutorial step that makes a named settlement offer a new contract for the configured product on
 * activation, and then completes on the first poll.
 */
using System.Linq;

namespace ProjectAutomata {
    [TutorialObjectiveName("Offer Contract")]
    public class OfferContractTutorialObjective : TutorialObjective {
        public override bool pollingEnabled => true;

        public string settlementName;
        [GameDataObjectProperty(typeof(ProductDefinition))]
        public ProductDefinition product;

        public override void OnActivated() {
            base.OnActivated();

            // First throws if no settlement carries settlementName; string == is an exact,
            // case-sensitive comparison.
            var settlement = SettlementManager.instance.settlements.First(x => x.settlementName == settlementName);
            settlement.contracts.OfferNewContract(product);
        }

        public override bool PollObjectiveCompleted() {
            return true;
        }
    }
}
