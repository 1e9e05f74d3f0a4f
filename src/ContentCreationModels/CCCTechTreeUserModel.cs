/*
 * Configures a TechTreeUser by resolving each named effect prefab into a TechTreeEffectCollection.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(TechTreeUser))]
    public class CCCTechTreeUserModel : ContentCreationComponentModel<TechTreeUser>
    {
        public string[] effectPrefabs;

        protected override void _LoadData(TechTreeUser component)
        {
            // Names resolve in order through GameData.instance, and the resulting array keeps that
            // order.
            component.globalEffects = effectPrefabs.Select(p => GameData.instance.GetAsset<TechTreeEffectCollection>(p)).ToArray();
        }
    }
}
