/*
 * Which side vehicles drive on: left, right, or none.
 */
namespace ProjectAutomata
{
    public enum DriveLaneSide
    {
        LEFT_HANDED,
        RIGHT_HANDED,
        NONE
    }
}
