/*
 * Specializes the generic building panel module view model for the Shop component and adds nothing
 * of its own.
 */
namespace ProjectAutomata
{
	public class ShopBuildingPanelViewModel : BuildingPanelModuleViewModel<Shop>
	{
	}
}
