using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    /**
     * This manager handles the visualization of transport
     * Logic is separated in 3 controllers, each with their own responsibilities
     * Color controller is responsible for setting all building and circuits of the
     * target building to color or grayscale
     * Line controller is responsible for rendering the actual circuits which transport take
     * Icon controller is responsible for rendering iconds on the empty start / end positions for
     * each circuit
	 */
	public class TransportVisualizationManager : ManagerBehaviour<TransportVisualizationManager>
	{
		public TransportLine transportLine;

		public TransportIcon transportIcon;

		public Material transportLineMaterial;

		public float transportLineAnimationSpeed;

        public float transportLineUpdateInterval;

        private TransportLineController _lineController;

		private TransportIconController _iconController;

		private TransportColorController _colorController;

        public bool visible { get { return _visible; } }
        public PostProcessProfile grayscaleProfile;
        private GameObject[] buildings;
        public Camera overlayCamera;
        public Building building { get; private set; }

        private bool _visible = false;

        private List<ITransportVizConnection> allJobs = new List<ITransportVizConnection>();

        private void Awake()
        {
            _lineController = new TransportLineController(transportLine, transportLineMaterial, transportLineAnimationSpeed, transportLineUpdateInterval);
            _iconController = new TransportIconController(transportIcon, transportLineUpdateInterval);
            _colorController = new TransportColorController(
				transportLineUpdateInterval,
				grayscaleProfile,
				overlayCamera,
				LayerMask.NameToLayer("TransportVisualisation"),
				LayerMask.NameToLayer("Default")
			);
        }

		/**
		 * If any transport viz is currenlty shown it will hide that first and than show
		 * for the new building. If a viz has already been setup for a building we will not
		 * setup a new one. If for someone reason want to setup viz for a new building
		 * because the building has been upgraded or someone taht doesn't matter, can
		 * pass a additional override param to force the setup
		 * Returns true if something is shown
		 */
		public bool ShowTransport(Building building, bool overrideVisibility = false)
        {
			// While one view is shown, a second call is ignored unless overrideVisibility forces a
			// rebuild.
			if (_visible && !overrideVisibility)
			{
				return false;
			}

			// Resets all controllers before the job list is refilled, because every controller
			// keeps a reference to allJobs.
			HideTransport();

			_visible = true;
			this.building = building;

			allJobs.Clear();

			var outgoingManual = building.GetComponent<ManualDestinationManager>();
			if (outgoingManual)
            {
				LoadOutgoingConnections(outgoingManual, allJobs);
				LoadIncommingConnections(outgoingManual, allJobs);
			}

            IWarehouseClient sender = building.GetComponent<IWarehouseClient>();
            if (sender != null)
            {
                LoadAutoConnections(sender, allJobs);
            }

            var warehouse = building.GetComponent<Warehouse>();
            if (warehouse)
			{
				LoadWarehouseConnections(warehouse, allJobs);
			}

            // All three controllers share the same list, so its order matches their parallel
            // element lists.
            _colorController.Show(allJobs, this.building);
			_iconController.Show(allJobs, this.building);
            _lineController.Show(allJobs, this.building);

            return true;
        }

        public void HideTransport()
        {
			if (_visible)
			{
				building = null;
				_visible = false;
				_iconController.Hide();
				_lineController.Hide();
				_colorController.Hide();
				// Clears the shared list after the controllers have recycled their elements, which
				// they do by walking that same list.
				allJobs.Clear();
			}
        }

        void Update()
        {
            _lineController.Update();
            _iconController.Update();
			_colorController.Update();
        }

		private void LoadOutgoingConnections(ManualDestinationManager manager, List<ITransportVizConnection> list)
		{
			foreach (var item in manager.slots)
			{
				list.Add(new ManualTransportVizConnection(item, false));
			}
		}

		/// <summary>
		/// Scans every building, so the cost grows with the number of buildings.
		/// </summary>
		private void LoadIncommingConnections(ManualDestinationManager manager, List<ITransportVizConnection> list)
		{
			// incoming manual destinations are a bit harder to find
			// we need to loop over all buildings and see which managers point to the
			// current managers logistics object
			foreach (var item in ManagerBehaviour<BuildingManager>.instance.buildingsList)
			{
				// not all buildings have logistics objects, so we need to check this first
				if (item.logistics != null)
				{
					var otherManager = item.GetComponent<ManualDestinationManager>();
					if (otherManager != null)
					{
						foreach (var slot in otherManager.slots)
						{
							// Uses this.building, which has to be set before this is called.
							if (slot != null && slot.destination == building.logistics)
							{
								list.Add(new ManualTransportVizConnection(slot, true));
							}
						}
					}
				}
			}
		}

		private void LoadAutoConnections(IWarehouseClient warehouseClient, List<ITransportVizConnection> allJobs)
		{
			var predictions = ListPool<PredictedRecurringTransport>.Get();
			var recPush = warehouseClient as IWarehousePushPredictor;
			if (recPush != null)
			{
				recPush.GetPredictedPush(predictions);
				foreach (var item in predictions)
				{
					allJobs.Add(new AutoTransportVizConnection(item.warehouse, warehouseClient, item.definition, false, false));
				}
			}

			var recPull = warehouseClient as IWarehousePullPredictor;
			if (recPull != null)
			{
				predictions.Clear();
				recPull.GetPredictedPull(predictions);
				foreach (var prediction in predictions)
				{
					// Each pull prediction adds one connection per warehouse in range, so pulls
					// appear once for every warehouse.
					foreach (var warehouse in warehouseClient.warehousesInRange)
					{
						allJobs.Add(new AutoTransportVizConnection(warehouse, warehouseClient, prediction.definition, true, false));
					}
				}
			}
		}

		private void LoadWarehouseConnections(Warehouse warehouse, List<ITransportVizConnection> allJobs)
		{
			var predictions = ListPool<PredictedRecurringTransport>.Get();
			var clients = warehouse.GetClients(null);
			foreach (var sender in clients)
			{
				// when an unassigned dropoff point is active it can be a client to many warehouses
				// but it's incoming / out is always only relevant to one
				// mapping it to all warehouses it is connected to would confuse players
				if (sender.warehouse.Equals(warehouse))
				{
					var recPush = sender as IWarehousePushPredictor;
					if (recPush != null)
					{
						predictions.Clear();
						recPush.GetPredictedPush(predictions);
						foreach (var item in predictions)
						{
							// Push and pull are flipped compared to LoadAutoConnections, because
							// here the view is from the warehouse side.
							allJobs.Add(new AutoTransportVizConnection(warehouse, sender, item.definition, true, true));
						}
					}

					var recPull = sender as IWarehousePullPredictor;
					if (recPull != null)
					{
						predictions.Clear();
						recPull.GetPredictedPull(predictions);
						foreach (var item in predictions)
						{
							allJobs.Add(new AutoTransportVizConnection(warehouse, sender, item.definition, false, true));
						}
					}
				}
			}
			ListPool<IWarehouseClient>.Return(clients);
			ListPool<PredictedRecurringTransport>.Return(predictions);
		}
	}
}
