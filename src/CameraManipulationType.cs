/*
 * Kinds of camera input action, covering move speeds, rotate, zoom, mode toggle and flyby.
 */
namespace ProjectAutomata
{
    public enum CameraManipulationType
    {
        Move,
        FastMove, 
        SlowMove,
        Rotate,
        Zoom,
        ModeToggle,
        FlybyMove,
        FlybyLookAround,
        FlybyFly,
    }
}
