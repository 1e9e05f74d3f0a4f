/*
 * Picks the target building for a dynamic world event.
 */
namespace ProjectAutomata
{
	public interface ITargetedObjective
	{
		Building GetTargetBuilding(DynamicWorldEvent dynamicWorldEvent);
	}
}
