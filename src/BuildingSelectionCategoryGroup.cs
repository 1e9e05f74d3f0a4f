/*
 * Design-time asset describing one building overview group. It holds the categories and tags it
 * covers, its name, order and icon, and whether it lists only the player's buildings or also
 * contract and event destinations.
 */
using UnityEngine;
using SVGImporter;

namespace ProjectAutomata {
    [CreateAssetMenu(fileName = "New Building Selection Category Group", menuName = "Rise of Industry/Building Selection Category Group")]
    public class BuildingSelectionCategoryGroup : ScriptableObject {
        public string groupName;

        public int uiOrder;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory[] categories;

        [GameDataObjectProperty(typeof(BuildingTag), null)]
        public BuildingTag[] tags;

        public bool ownedByPlayerOnly = true;

        public bool includeContractDestinations;

        public bool includeEventDestinations;

        public bool isManualDestinationGroup;

        public SVGAsset icon;
    }
}
