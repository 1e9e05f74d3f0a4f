/*
 * Shows the static event for acquired share bundles, writing the local player's remaining bundle
 * count into the description; the camera does not move.
 */
namespace ProjectAutomata
{
    public class ShareBundleAcquiredWorldEventViewModel : WorldEventViewModel
    {
        public ShareBundleAcquiredWorldEventViewModel(StaticWorldEvent worldEvent) : base(worldEvent)
        {
        }

        public override string eventDescription
        {
            get
            {
                // {0} is the bundle count less the bundles held by the competition, so 10 bundles
                // with 3 held by others shows 7; missing text gives an empty description.
                return string.IsNullOrEmpty(worldEvent?.data?.description) ?
                    string.Empty :
                    string.Format(worldEvent.data.description, localPlayerSharesAgent.bundleCount - localPlayerSharesAgent.CountBundlesOwnedByCompetition());
            }
        }

        private CompanySharesAgent _localPlayerSharesAgent;
        CompanySharesAgent localPlayerSharesAgent
        {
            get => _localPlayerSharesAgent == null ?
                _localPlayerSharesAgent = Player.localPlayer.Get<CompanySharesAgent>() :
                _localPlayerSharesAgent;
        }

        public override void MoveCamera()
        {
            // no camera movement for this event
        }
    }
}
