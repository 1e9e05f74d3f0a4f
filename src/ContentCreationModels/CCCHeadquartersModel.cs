/*
 * Loads Headquarters data from JSON. Each visuals entry is converted into a runtime config entry
 * whose category, icon, header and visuals object are resolved by name. The cost, required unlocks
 * and bill category for visual changes are resolved as game-data assets.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(Headquarters))]
[CCMValidationSupressMissingFields("loansBuildingPanelModule", "researchBuildingPanelModule")]
public class CCCHeadquartersModel : ContentCreationComponentModel<Headquarters>
{
    /// <summary>
    /// JSON shape of one headquarters visuals option; Get turns its names into asset references.
    /// </summary>
    public class HeadquatersVisualsConfigEntry
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public HeadquatersVisualsType type;
        public int tier;
        public string techTreeCategory;
        public string icon;
        public string header;
        public string visuals;


        /// <summary>
        /// The tech tree category comes from game data, while the two sprites and the visuals
        /// GameObject are loaded as plain assets.
        /// </summary>
        public new ProjectAutomata.HeadquatersVisualsConfigEntry Get()
        {
            var x = new ProjectAutomata.HeadquatersVisualsConfigEntry();
            x.type = type;
            x.tier = tier;
            x.techTreeCategory = ContentCreationUtil.ResolveGameDataAsset<TechTreeCategory>(techTreeCategory);
            x.icon = ContentCreationUtil.ResolveAsset<Sprite>(icon);
            x.header = ContentCreationUtil.ResolveAsset<Sprite>(header);
            x.visuals = ContentCreationUtil.ResolveAsset<GameObject>(visuals);
            return x;
        }
    }

    /// <summary>
    /// Unity's FormerlySerializedAs lets data stored under "_visuals" load into this field.
    /// </summary>
    [FormerlySerializedAs("_visuals")]
    public HeadquatersVisualsConfigEntry[] visuals;
    public string cost;
    /// <summary>
    /// Resolved as a Formula, like cost.
    /// </summary>
    public string requiredUnlocks;
    public string changeVisualsBillCategory;
    protected override void _LoadData(Headquarters component)
    {
        // Runtime entries keep the JSON order.
        component.visuals = visuals.Select(v => v.Get()).ToArray();
        component.cost = ContentCreationUtil.ResolveGameDataAsset<Formula>(cost);
        component.requiredUnlocks = ContentCreationUtil.ResolveGameDataAsset<Formula>(requiredUnlocks);
        component.changeVisualsBillCategory = ContentCreationUtil.ResolveGameDataAsset<MoneyBillCategory>(changeVisualsBillCategory);
    }
}
}
