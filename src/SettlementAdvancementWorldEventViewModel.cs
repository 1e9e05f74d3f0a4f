/*
 * Shows a static world event about a settlement advancing, filling its name and description
 * formats from the settlement of the event's region, and jumps the camera straight to that
 * region's building.
 */
namespace ProjectAutomata
{
    public class SettlementAdvancementWorldEventViewModel : WorldEventViewModel
    {
        public SettlementAdvancementWorldEventViewModel(StaticWorldEvent worldEvent) : base(worldEvent)
        {
        }

        public override string eventName
        {
            get 
            {
                // A missing or empty format gives an empty name; otherwise {0} takes the
                // settlement name and {1} its tier name.
                return string.IsNullOrEmpty(worldEvent?.data?.eventName) ? 
                    string.Empty : 
                    string.Format(worldEvent.data.eventName, settlement.settlementName, settlement.tier.tierName);
            }
        }

        public override string eventDescription
        {
            get 
            {
                return string.IsNullOrEmpty(worldEvent?.data?.description) ?
                    string.Empty :
                    string.Format(worldEvent.data.description, settlement.settlementName);
            }
        }

        SettlementBase settlement { get { return worldEvent.region.settlement; } }

        public override void MoveCamera()
        {
            ManagerBehaviour<CameraManager>.instance.LookAt(worldEvent.region.regionalBuilding, LookAtMovementType.IMMEDIATE);
        }
    }
}
