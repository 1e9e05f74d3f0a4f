/*
 * Shows one dynamic event objective, asking the objective for its text with the event on first
 * read and keeping it.
 */
namespace ProjectAutomata
{
    public class WorldEventObjectiveViewModel
    {
        private DynamicEventObjective _objective;
        private DynamicWorldEvent _worldEvent;
        private string _description = string.Empty;

        public WorldEventObjectiveViewModel(DynamicEventObjective objective, DynamicWorldEvent worldEvent)
        {
            _objective = objective;
            _worldEvent = worldEvent;
        }

        public string description
        {
            get
            {
                // An empty text is not kept, so it is requested again on every read.
                if (string.IsNullOrEmpty(_description))
                {
                    _description = _objective.Description(_worldEvent);
                }
                return _description;
            }
        }
    }
}
