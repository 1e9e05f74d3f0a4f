/*
 * Shared click-to-open-UI model. It resolves a ContextBasedUI by name and copies the
 * onlyOneAtATime flag.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [CCMValidationSupressMissingFields("alreadyExistingUI")]
    public class CCCOpenContextBasedUIOnClickModelBase<T> : ContentCreationComponentModel<T> where T : OpenContextBasedUIOnClick
    {
        /// <summary>
        /// The alias maps this field to the component's ui field for validation. It defaults to the
        /// asset named "BuildingPanel".
        /// </summary>
        [CCMValidationFieldAlias("ui")] public string contextBasedUI = "BuildingPanel";

        public bool onlyOneAtATime = true;

        protected override void _LoadData(T component)
        {
            component.ui = ContentCreationUtil.ResolveGameDataAsset<ContextBasedUI>(this.contextBasedUI);
            component.onlyOneAtATime = onlyOneAtATime;
        }
    }
}
