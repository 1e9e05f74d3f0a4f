/*
 * CCVehicleModelBase fills the speed, acceleration and network values of any Vehicle, attaches the
 * default vehicle components and adds the visualization; CCVehicleModel only binds that loading to
 * Vehicle itself.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{   
    [ContentCreationModel(entityType=typeof(ProjectAutomata.Vehicle))]
    public class CCVehicleModel: CCVehicleModelBase<Vehicle>
    {        
    }	

    public class CCVehicleModelBase<T>: CCGameObjectEntityModel<T> where T: Vehicle
    {  
        public string visualization;                        
        public float maxSpeed;
        public float acceleration;
        public string networkName;
        public int storageSlots;	

        public override void LoadData()
        {
            // handle vehicle data & load
            obj.maxSpeed = maxSpeed;
            obj.acceleration = acceleration;
            obj.networkName = networkName;
            // handle default components
            SingleProductStorage storage = go.AddComponent<SingleProductStorage>();
            storage.slots = storageSlots;
            go.AddComponent<OpenVehicleTooltip>();
            go.AddComponent<VehicleCameraFollow>();
            go.AddComponent<VehicleProductVisualization>();
            // handle model
            ContentCreationUtil.AddVisualization(visualization, go);
        }     
    }	
}
