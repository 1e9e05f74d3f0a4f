/*
 * Keeps a vehicle's transform registered with the traffic heatmap while the component is enabled,
 * and resets its current tile's idle time on both enable and disable. Once the world is ready, it
 * removes from the heatmap any vehicle whose lock override has disableLocking set.
 */
using UnityEngine;

namespace ProjectAutomata;

public class TrafficHeatmapAgent : VehicleBehaviour, IWorldReadyListener
{
	private Transform _transform;

	private void Awake()
	{
		_transform = base.transform;
	}

	private void OnEnable()
	{
		ManagerBehaviour<TrafficHeatmapManager>.instance?.RegisterToHeatmap(_transform);
		ManagerBehaviour<TrafficHeatmapManager>.instance?.ResetIdleTime(Tile.GetIndex(base.transform.position));
	}

	private void OnDisable()
	{
		ManagerBehaviour<TrafficHeatmapManager>.instance?.DeregisterFromHeatmap(_transform);
		ManagerBehaviour<TrafficHeatmapManager>.instance?.ResetIdleTime(Tile.GetIndex(base.transform.position));
	}

	public void OnWorldBecameReady(bool isLoadedFromSavegame)
	{
		VehicleLockOverride component = ((Component)vehicle).GetComponent<VehicleLockOverride>();
		if ((bool)component && component.disableLocking)
		{
			ManagerBehaviour<TrafficHeatmapManager>.instance.DeregisterFromHeatmap(_transform);
		}
	}
}
