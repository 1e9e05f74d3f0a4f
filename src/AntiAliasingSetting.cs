/*
 * Anti-aliasing mode choice: off, FXAA, or TAA.
 */
namespace ProjectAutomata
{
    public enum AntiAliasingSetting
    {
        OFF,
        FXAA,
        TAA
    }
}
