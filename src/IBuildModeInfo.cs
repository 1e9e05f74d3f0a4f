/*
 * Capability queries for whether something can be duplicated, demolished, or undone.
 */
namespace ProjectAutomata
{
    public interface IBuildModeInfo
    {
        bool CanBeDuplicated();
        bool CanBeDemolished();
        bool CanBeUndone();
    }
}
