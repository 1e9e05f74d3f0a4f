/*
 * Outcome of a building queue request: succeeded or failed.
 */
namespace ProjectAutomata
{
    public enum BuildingQueueRequestState
    {
        SUCCEEDED,
        FAILED
    }
}
