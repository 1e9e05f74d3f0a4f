/*
 * Three-way graphics setting: disabled, enabled, or enabled everywhere.
 */
namespace ProjectAutomata
{
    public enum AnisoSetting
    {
        DISABLED,
        ENABLED,
        EVERYWHERE
    }
}
