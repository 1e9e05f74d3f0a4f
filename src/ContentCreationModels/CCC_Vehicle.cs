/*
 * Binds vehicle-related component models to their runtime components through
 * ContentCreationComponentModel attributes, and copies their data in each _LoadData override.
 * Numbers and flags are copied directly. String fields naming prefabs are turned into GameObjects
 * by ContentCreationUtil.ResolveAsset, and string fields naming transforms are looked up on the
 * component's own game object with Utils.FindChildWithName.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(AircraftMover))]
    public class CCCAircraftMoverModel: ContentCreationComponentModel<AircraftMover>
    {
		/// <summary>
		/// Initializers give 5 and 1.5 as the model's starting values; all three are copied to the
		/// mover unchanged.
		/// </summary>
		public float flightHeight = 5;
		public float takeoffTurnHeight = 1.5f;
		public float takeoffTime;
        protected override void _LoadData(AircraftMover component)
        {
			component.flightHeight = flightHeight;
			component.takeoffTurnHeight = takeoffTurnHeight;
			component.takeoffTime = takeoffTime;
        }     
    }

	/// <summary>
	/// With these two names suppressed, ValidateModel will not report target fields called
	/// originPos or originOrientation for this model.
	/// </summary>
	[CCMValidationSupressMissingFields("originPos", "originOrientation")]
	[ContentCreationComponentModel(componentType=typeof(ProjectAutomata.Airfield))]
    public class CCCAirfieldModel: ContentCreationComponentModel<Airfield>
    {
		public string originPosition;
		public float queueBarrierRadius;
        protected override void _LoadData(Airfield component)
        {
			// The search runs on the Airfield's own game object, so the name has to refer to a
			// transform in that object's hierarchy.
			component.originPosition = Utils.FindChildWithName(component.gameObject, originPosition);
        }     
    }

    [ContentCreationComponentModel(componentType=typeof(BoatMover))]
    public class CCCBoatMoverModel: ContentCreationComponentModel<BoatMover>
    {
        /// <summary>
        /// No fields are declared, so nothing is set on the BoatMover; the attribute alone links
        /// this model to the component.
        /// </summary>
        protected override void _LoadData(BoatMover component)
        {
        }     
    }

    [ContentCreationComponentModel(componentType=typeof(TrafficAgent))]
    public class CCCTrafficAgentModel: ContentCreationComponentModel<TrafficAgent>
    {
		public float clippingSlowdownFactor;
        public float heatSpeedClampMin = 0.25f;
        public float heatSpeedClampMax = 1f;
		public float intersectionLockTimeout;
        public float directionDotThreshold = 0.9f;    
        /// <summary>
        /// Material references are passed straight through, so the agent holds the very same
        /// Material objects as the model, with no name lookup.
        /// </summary>
        public Material defaultMaterial;
        public Material transparentMaterial;    

        protected override void _LoadData(TrafficAgent component)
        {
			component.clippingSlowdownFactor = clippingSlowdownFactor;
			component.intersectionLockTimeout = intersectionLockTimeout;
            component.heatSpeedClampMin = heatSpeedClampMin;
            component.heatSpeedClampMax = heatSpeedClampMax;
            component.directionDotThreshold = directionDotThreshold;
            component.defaultMaterial = defaultMaterial;
            component.transparentMaterial = transparentMaterial;
        }     
    }

    [ContentCreationComponentModel(componentType=typeof(TrainMover))]
    public class CCCTrainMoverModel: ContentCreationComponentModel<TrainMover>
    {
		
        /// <summary>
        /// Like the boat mover model, this declares nothing to copy, so loading leaves the
        /// TrainMover unchanged.
        /// </summary>
        protected override void _LoadData(TrainMover component)
        {
			
        }     
    }

    [ContentCreationComponentModel(componentType=typeof(TruckMover))]
    public class CCCTruckMoverModel: ContentCreationComponentModel<TruckMover>
    {
		public float cornerTurnDistance = 0.6f;
        public float smoothness = 0.3f;

        protected override void _LoadData(TruckMover component)
        {
			component.cornerTurnDistance = cornerTurnDistance;
            component.smoothness = smoothness;
        }     
    }

    [ContentCreationComponentModel(componentType=typeof(VehicleDeath))]
    public class CCCVehicleDeathModel: ContentCreationComponentModel<VehicleDeath>
    {
		public bool noTileUnderVehicle;
		public bool onTriggerEnter;
		public bool isChildOfVehicle;
		public string particleSystem;
		public string wreck;
    	public float particlesLifetime = 2f;
    	public float wreckLifetime = 45f;
        protected override void _LoadData(VehicleDeath component)
        {
			component.noTileUnderVehicle = noTileUnderVehicle;
			component.onTriggerEnter = onTriggerEnter;
			component.isChildOfVehicle = isChildOfVehicle;
			// Both names resolve to GameObject assets; the two lifetimes are copied separately and
			// start at 2 and 45.
			component.particleSystem = ContentCreationUtil.ResolveAsset<GameObject>(particleSystem);
			component.wreck = ContentCreationUtil.ResolveAsset<GameObject>(wreck);
			component.particlesLifetime = particlesLifetime;
			component.wreckLifetime = wreckLifetime;
        }     
    }
        
    public class CCCVehicleProductVisualizationModel : ContentCreationComponentModel<VehicleProductVisualization>
    {
		public string visualizationProductAnchorTransformName = "ProductAnchor";
        protected override void _LoadData(VehicleProductVisualization component)
        {
            // Looks for a child named ProductAnchor unless the model holds another name.
            component.productAnchor = Utils.FindChildWithName(component.gameObject, visualizationProductAnchorTransformName);
        }     
    }

    [ContentCreationComponentModel(componentType=typeof(VehicleSmoke))]
    public class CCCVehicleSmokeModel: ContentCreationComponentModel<VehicleSmoke>
    {
		public string prefab;
		public string smokeTransform;
		public float movementEmissionThreshold;
        protected override void _LoadData(VehicleSmoke component)
        {
			component.prefab = ContentCreationUtil.ResolveAsset<GameObject>(prefab);
			// prefab goes through the asset lookup, whereas smokeTransform is searched on the
			// vehicle's own game object.
			component.smokeTransform = Utils.FindChildWithName(component.gameObject, smokeTransform);
			component.movementEmissionThreshold = movementEmissionThreshold;
        }     
    }
}
