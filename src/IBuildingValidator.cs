/*
 * Single check of whether a given building can be built.
 */
namespace ProjectAutomata
{
    public interface IBuildingValidator
    {
        bool CanBuild(Building building);
    }
}
