using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    /**
	 * Controller for the visual elements that render who transport flows. 2 types, lines and icons
     * will check if the end points of an connection are different and the colors of the elements
     * need to change
	 */
	public abstract class TransportVizElementController<T>
	{
        protected bool _show;

		protected float _updateInterval;
		protected float _lastUpdate;

		protected Building _origin;

		protected List<T> _elements = new List<T>();
        protected List<ITransportVizConnection> _slots = new List<ITransportVizConnection>();

        abstract protected T GetElement(ITransportVizConnection slot, bool incoming);

		abstract protected void RecycleElement(T element);

        public TransportVizElementController(float updateInterval)
		{
			_updateInterval = updateInterval;
		}

        public virtual void Show(List<ITransportVizConnection> templates, Building origin)
        {
            _origin = origin;
            // Stores the caller's list by reference; Hide clears that same list.
            _slots = templates;
			foreach (var item in templates)
			{
                _elements.Add(GetElement(item, item.isIncoming));
			}
			// + 0.1f to make sure we don't update twice during the same frame that Show() was called
			_lastUpdate = Time.unscaledTime - _updateInterval + 0.1f;
            _show = true;
        }

        public virtual void Hide()
        {
			foreach (T item in _elements)
            {
				RecycleElement(item);
			}
            _elements.Clear();
			_slots.Clear();
            _show = false;
        }

		protected bool NeedsUpdate()
		{
			// Uses unscaled time so the refresh keeps running while the game is paused or sped up.
			return _show && _lastUpdate + _updateInterval < Time.unscaledTime;
		}

		public virtual void Update()
		{
			if (NeedsUpdate())
			{
				_lastUpdate = Time.unscaledTime;
			}
		}

		protected bool SlotIsActive(ITransportVizConnection slot)
		{
			return slot != null && slot.destination != null && slot.origin != null;
		}

		protected bool IsIncoming(ITransportVizConnection slot)
		{
			return slot != null && ReferenceEquals(slot.destination, _origin.logistics);
		}

		protected GameObject GetBuildingGameObject(ILogisticsUser user)
		{
			// Throws if the connection manager is not a BuildingConnectionManager.
			var building = user == null || user.connectionManager == null ? null : (user.connectionManager as BuildingConnectionManager).building;
			return building == null ? null : building.gameObject;
		}
	}
}
