/*
 * Window mode: windowed, borderless, or exclusive full screen.
 */
namespace ProjectAutomata
{
    public enum FullScreenSetting
    {
        WINDOWED,
        BORDERLESS,
        EXCUSIVE_FULLSCREEN
    }
}
