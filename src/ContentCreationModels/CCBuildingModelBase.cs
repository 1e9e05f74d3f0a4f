/*
 * Fills the data shared by building prefabs. It adds the visualization to the GameObject, copies
 * display text, cost and UI order, and resolves icons, dust effect, placement sound, category and
 * tags by name. CreatePlacementAudioEvent turns an optional clip name into a one-clip audio event.
 */
using Newtonsoft.Json.Linq;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    public class CCBuildingModelBase : CCGameObjectEntityModel<Building>
    {
        public string visualization;

        public string buildingName;

        public string buildingPanelName;

        public string description;

        public float baseCost;

        public string spawnDust;

        public int uiOrder;

        public string svgIcon;

        public string constructionBarIcon;

        /// <summary>
        /// Read from JSON as headerImage but matched in validation under buildingPanelHeaderImage,
        /// the asset field that LoadData copies it into.
        /// </summary>
        [CCMValidationFieldAlias("buildingPanelHeaderImage")]
        public string headerImage;

        public string placementClip;

        public string[] tags;

        public string category;

        /// <summary>
        /// Name prefixes of the nine smoke children that should show only while the building runs;
        /// prefixes with no matching child are dropped in LoadData.
        /// </summary>
        public string[] onlyEnabledOnBuildingRunning = new string[]
            {"SmokeHighHigh", "SmokeHighLow", "SmokeHighMedium", "SmokeLowHigh", "SmokeLowLow", "SmokeLowMedium", "SmokeMediumHigh", "SmokeMediumLow", "SmokeMediumMedium"};

        public override void LoadData()
        {
            ContentCreationUtil.AddVisualization(visualization, go);

            this.obj.buildingName = buildingName;
            this.obj.buildingPanelName = buildingPanelName;
            this.obj.description = description;
            this.obj.baseCost = baseCost;
            // The resolved object must exist, since GetComponent is called on it directly.
            this.obj.spawnDust = ContentCreationUtil.ResolveAsset<GameObject>(spawnDust).GetComponent<ParticleSystem>();
            this.obj.uiOrder = uiOrder;
            this.obj.svgIcon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
            this.obj.constructionBarIcon = ContentCreationUtil.ResolveAsset<Sprite>(constructionBarIcon);
            this.obj.buildingPanelHeaderImage = ContentCreationUtil.ResolveAsset<Sprite>(headerImage);
            this.obj.placementAudioEvent = CreatePlacementAudioEvent();
            this.obj.category = ContentCreationUtil.ResolveGameDataAsset<DataCategory>(category);
            this.obj.tags = ContentCreationUtil.ResolveGameDataAssets<BuildingTag>(tags).ToArray();
            this.obj.onlyEnabledOnBuildingRunning = onlyEnabledOnBuildingRunning.Select(x => Utils.FindChildWithNameStartingWith(go, x)).Where(x => x).Select(x => x.gameObject).ToArray();
            // State flags start cleared on every load.
            this.obj.buildingStateFlags = BuildingStateFlags.None;
        }

        private AudioEvent CreatePlacementAudioEvent()
        {
            var clip = ContentCreationUtil.ResolveAsset<AudioClip>(placementClip);
            // An unresolved clip yields no audio event, so the building then gets a null
            // placementAudioEvent.
            if (!clip)
            {
                return null;
            }


            var placementAudioEvent = ScriptableObject.CreateInstance<SimpleAudioEvent>();


            placementAudioEvent.clips = new AudioClip[1]
            {
                clip
            };
            // Equal range ends give a fixed volume and pitch of 1, with no random variation per
            // play.
            placementAudioEvent.volume = new RangedFloat(1f, 1f);
            placementAudioEvent.pitch = new RangedFloat(1f, 1f);

            return placementAudioEvent;
        }
    }
}
