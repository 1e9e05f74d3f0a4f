/*
 * Camera mode choice: locked, top-down, or flyby.
 */
namespace ProjectAutomata
{
    public enum CameraModeType
    {
        LOCKED,
        TOPDOWN,
        FLYBY
    }
}
