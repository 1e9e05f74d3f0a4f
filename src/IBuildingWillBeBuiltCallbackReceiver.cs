/*
 * Callback for a prefab about to be built at a position and rotation for an owner.
 */
namespace ProjectAutomata
{
    public interface IBuildingWillBeBuiltCallbackReceiver
    {
        void OnWillBeBuilt(IActor owner, Building prefab, int x, int y, Direction rotation);
    }
}
