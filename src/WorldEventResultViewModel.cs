/*
 * Turns one possible result of a dynamic world event into a label: the resulting event's name,
 * marked stronger or weaker by its effect modifier, or empty when the result has no effect.
 */
namespace ProjectAutomata
{
    public class WorldEventResultViewModel
    {
        private DynamicWorldEventData.DynamicWorldEventEffect _result;
        private WorldEventManagerViewModel.UiLocalizedText _localizations;

        public WorldEventResultViewModel(DynamicWorldEventData.DynamicWorldEventEffect result, WorldEventManagerViewModel.UiLocalizedText localizations)
        {
            _result = result;
            _localizations = localizations;
        }

        public bool noEffect
        {
            get { return _result.noEffect; }
        }

        public string description
        {
            get
            {
                if (_result.noEffect)
                {
                    return string.Empty;
                }
                else if (_result.effectModifier > 1)
                {
                    return string.Format(_localizations.stronger, _result.eventData.eventName);
                }
                else if (_result.effectModifier < 1)
                {
                    return string.Format(_localizations.weaker, _result.eventData.eventName);
                }
                else
                {
                    return _result.eventData.eventName;
                }
            }
        }
    }
}
