/*
 * Callback that executes a construction bar command, noting whether a hotkey triggered it.
 */
namespace ProjectAutomata
{
    public delegate void ExecuteCommandDelegate(ConstructionBarCommand command, bool fromHotkey);
}
