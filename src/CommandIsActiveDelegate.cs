/*
 * Predicate deciding whether a construction bar command is currently active.
 */
namespace ProjectAutomata
{
    public delegate bool CommandIsActiveDelegate(ConstructionBarCommand command);
}
