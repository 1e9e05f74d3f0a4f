/*
 * Carries the data of a static world event whose notification was expanded during a tutorial.
 */
namespace ProjectAutomata
{
    public struct WorldEventNotificationOpenedEvent
    {
        public StaticWorldEventData eventData;

        public WorldEventNotificationOpenedEvent(StaticWorldEventData eventData)
        {
            this.eventData = eventData;
        }
    }
}
