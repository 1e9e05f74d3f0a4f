/*
 * Callback signature taking a single building and returning nothing.
 */
namespace ProjectAutomata
{
    public delegate void BuildingDelegate(Building building);
}
