/*
 * Shows one settlement's PR and marketing event as a world event entry that is always marked good.
 * No world event is passed to the base, so the entry keeps its own name format, icon, settlement
 * and event, and builds its text from them on each read.
 */
using SVGImporter;

namespace ProjectAutomata
{
    public class PrAndMarketingWorldEventViewModel : WorldEventViewModel
    {
        public PrAndMarketingEvent prAndMarketingEvent { get; set; }
        public Settlement settlement { get; set; }
        
        private SVGAsset _icon;
        private string _name;

        public PrAndMarketingWorldEventViewModel(string name, SVGAsset icon, Settlement settlement, PrAndMarketingEvent prAndMarketingEvent)
            : base(null)
        {
            _name = name;
            _icon = icon;
            this.settlement = settlement;
            this.prAndMarketingEvent = prAndMarketingEvent;
        }

        public override string eventName
        {
            // The stored name is a format string whose {0} takes the settlement name, so "{0} PR
            // Event" for a settlement named Northbay reads "Northbay PR Event".
            get { return string.Format(_name, settlement.settlementName); }
        }

        public override SVGAsset icon
        {
            get { return _icon; }
        }

        public override string eventDescription
        {
            get { return prAndMarketingEvent.GetFormattedDescription(settlement); }
        }

        public override WorldEventType eventType
        {
            get { return WorldEventType.Good; }
        }

        public override void MoveCamera()
        {
            // The camera moves only when the settlement has a contract target; otherwise the call
            // does nothing.
            if (settlement.buildings.contractTarget)
            {
                ManagerBehaviour<CameraManager>.instance.LookAt(settlement.buildings.contractTarget.building, LookAtMovementType.ANIMATED);
            }
        }
    }
}
