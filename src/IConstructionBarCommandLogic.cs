/*
 * Logic behind a construction bar command; its four members match the execute, enabled, active and
 * visible delegate signatures.
 */
namespace ProjectAutomata
{
    public interface IConstructionBarCommandLogic
    {
        void Execute(ConstructionBarCommand command, bool fromHotkey);
        bool IsEnabled(ConstructionBarCommand command);
        bool IsActive(ConstructionBarCommand command);
        bool IsVisible(ConstructionBarCommand command);
    }
}
