using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/**
	 * controller responsible for managing transport line visualizations
	 * Mainly this controller is responsible for making sure that we have the correct amount
	 * of lines active who are also mapped to the correct target objects
	 */
	public class TransportLineController : TransportVizElementController<TransportLine>
	{
		private readonly Vector2 _aimationSpeed;

		private TransportLine _transportLine;

		private Material _lineMaterial;

		public TransportLineController(TransportLine linePrefab, Material lineMaterial, float animSpeed, float updateInterval) : base(updateInterval)
		{
			_transportLine = linePrefab;
			_lineMaterial = lineMaterial;
			_aimationSpeed = new Vector2(animSpeed, 0);
			_updateInterval = updateInterval;
		}

        public override void Show(List<ITransportVizConnection> templates, Building origin)
        {
            base.Show(templates, origin);
			_lineMaterial.mainTextureOffset = Vector2.zero;
        }

        public override void Update()
        {
            if (_show)
            {
                _lineMaterial.mainTextureOffset += _aimationSpeed;
            }

            if (!NeedsUpdate())
            {
                return;
            }

			int activeSlots = 0;
			for (int i = 0; i < _slots.Count; i++)
			{
				if (_slots[i].isActive)
				{
					activeSlots++;
				}
			}

			// With 3 active slots, inverseSize is 0.25 and the offsets go 0.25, 0, -0.25 as
			// activeSlots counts down, which spreads the lines across the road.
			float inverseSize = 1.0f / (activeSlots + 1);
            for (int i = 0; i < _slots.Count; i++)
			{
				var slot = _slots[i];
				var line = _elements[i];

				var circuit = slot == null ? null : slot.path;

				// when the circuit is null it means it's already been reset
				// or it was never set
				// either way, we have nothing to do
				if (circuit == null && line.path == null)
				{
					continue;
				}

				// Computed before the decrement below, so each active slot gets its own lateral
				// offset.
				float offset = inverseSize * activeSlots - 0.5f;
				// a empty building might have a null circuit which won't throw a null exception
				if (!ReferenceEquals(circuit, line.path) || line.NeedsRebuild() || offset != line.offset)
				{
                    var addPath = slot == null ? new List<Vector3>() : ReadAdditionalPath(slot.origin, false);
                    var prependPath = slot == null ? new List<Vector3>() : ReadAdditionalPath(slot.destination, true);
					// The arguments are swapped on purpose: Reset's append parameter takes the
					// parking path and its prepend parameter takes the leaving path.
					line.Reset(circuit, offset, prependPath, addPath, slot.isIncoming, slot.pathForward);
				}

				if (slot.isActive)
				{
					activeSlots--;
				}
			}

			base.Update();
		}

		protected override TransportLine GetElement(ITransportVizConnection slot, bool incoming)
		{
			return ManagerBehaviour<PrefabPool>.instance.RequestInstance(_transportLine.gameObject).GetComponent<TransportLine>();
		}

		protected override void RecycleElement(TransportLine element)
		{
			// Passing null data clears the line so a pooled instance shows nothing.
			element.Reset(null, 0, null, null, false, false);
			ManagerBehaviour<PrefabPool>.instance.ReturnInstance(element.gameObject);
		}

        private List<Vector3> ReadAdditionalPath(ILogisticsUser user, bool isParking)
        {
            // both buildings and port points have these sequences in their additional definitions
            var conns = user != null ? user.connectionManager as BuildingConnectionManager : null;

            if (conns == null)
            {
                return new List<Vector3>();
            }

            // This list comes from the pool and is never returned here.
            var list = ListPool<Vector3>.Get();
			// The leaving path comes from the origin, and the parking path from the destination.
			var path = !isParking ? conns.leavingPath : conns.parkingPath;
			foreach (var item in path)
			{
				list.Add(item.position);
			}
			return list;
        }
    }
}
