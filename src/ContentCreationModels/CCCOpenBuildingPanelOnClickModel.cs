/*
 * Extends the context-UI click model with a building panel module, which is resolved by name from
 * game data after the base fields are set.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(OpenBuildingPanelOnClick))]
    public class CCCOpenBuildingPanelOnClickModel : CCCOpenContextBasedUIOnClickModelBase<OpenBuildingPanelOnClick>
    {
        public string module;

        protected override void _LoadData(OpenBuildingPanelOnClick component)
        {
            // The base class resolves the UI and copies onlyOneAtATime first.
            base._LoadData(component);
            component.module = ContentCreationUtil.ResolveGameDataAsset<BuildingPanelModule>(this.module);
        }
    }
}
