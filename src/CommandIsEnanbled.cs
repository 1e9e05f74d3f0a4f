/*
 * Predicate deciding whether a construction bar command is enabled.
 */
namespace ProjectAutomata
{
    public delegate bool CommandIsEnanbled(ConstructionBarCommand command);
}
