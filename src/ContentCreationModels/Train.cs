/*
 * Defines models for train locomotives and wagons. The locomotive model reuses the shared vehicle
 * loading, then finds its wagon anchor and resolves its wagon prefab. The wagon model derives
 * straight from CCGameObjectEntityModel, so it gets none of the vehicle components and only adds
 * its visualization and finds its front and back anchors.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType=typeof(ProjectAutomata.TrainVehicle))]
    public class CCTrainVehicleModel: CCVehicleModelBase<TrainVehicle>
    {  
        public string transportRouteType;          
		[CCMValidationFieldAlias("anchor")]
		public string wagonAnchorTransformName;
		public string wagonPrefab;

        public override void LoadData()
        {
            base.LoadData();
            // This lookup comes after base.LoadData, which has already called AddVisualization on
            // go.
            obj.anchor = Utils.FindChildWithName(go, wagonAnchorTransformName);
            obj.wagonPrefab = ContentCreationUtil.ResolveGameDataAsset<TrainWagon>(wagonPrefab);
        }     
    }	

    [ContentCreationModel(entityType=typeof(ProjectAutomata.TrainWagon))]
    public class CCTrainWagonModel: CCGameObjectEntityModel<TrainWagon>
    {  
        public string visualization;                        
		[CCMValidationFieldAlias("anchorFront")]
		public string wagonAnchorFrontTransformName;
		[CCMValidationFieldAlias("anchorBack")]
		public string wagonAnchorBackTransformName;

        public override void LoadData()
        {
            ContentCreationUtil.AddVisualization(visualization, go);
            obj.anchorFront = Utils.FindChildWithName(go, wagonAnchorFrontTransformName);
            obj.anchorBack = Utils.FindChildWithName(go, wagonAnchorBackTransformName);
        }     
    }	 
}
