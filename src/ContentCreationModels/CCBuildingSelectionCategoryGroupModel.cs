/*
 * Copies a building selection group's name, order and flags onto its asset, and resolves each
 * category name to a DataCategory from game data.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(BuildingSelectionCategoryGroup))]

    public class CCBuildingSelectionCategoryGroupModel : CCSingleSOModel<BuildingSelectionCategoryGroup>
    {
        public string groupName;

        public int uiOrder;

        public string[] categories;

        /// <summary>
        /// Defaults to true when JSON omits the field, because deserialization starts from this
        /// initializer.
        /// </summary>
        public bool ownedByPlayerOnly = true;

        public bool includeContractDestinations;
        
        public bool isManualDestinationGroup;

        public string routeType;

        public override void LoadData()
        {
            obj.groupName = groupName;
            obj.uiOrder = uiOrder;
            obj.categories = ContentCreationUtil.ResolveGameDataAssets<DataCategory>(categories).ToArray();
            obj.ownedByPlayerOnly = ownedByPlayerOnly;
            obj.includeContractDestinations = includeContractDestinations;
            obj.isManualDestinationGroup = isManualDestinationGroup;
        }
    }
}
