/*
 * Queues a vehicle's honk when it is on screen and the traffic heat at its current tile reaches
 * criticalTrafficHeat, checking only when the random interval ticks; below that heat the honk is
 * stopped.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
	public class VehicleHonkingSound : VehicleBehaviour, IVehicleMainThreadUpdate {
		public RandomAwait updateInterval;
		public ProximityBasedAudioSource honkSource;
		public float criticalTrafficHeat = 1f;
		public RangedFloat honkDelay = new RangedFloat(8f, 32f);
		
		private float honkCooldown;
		private Renderer _vehicleRenderer;

		/// <summary>
		/// Starts with a random cooldown from honkDelay (8 to 32 s by default), so a vehicle cannot
		/// honk on its first critical check.
		/// </summary>
		private void Awake() {
			IncreaseCooldown();
			_vehicleRenderer = GetComponentInChildren<MeshRenderer>();
		}

		public void MainThreadUpdate() {
			if (!_vehicleRenderer.isVisible)
				return;

			var trafficHeatmap = TrafficHeatmapManager.instance;
			if (!trafficHeatmap.initialized)
				return;
			if (!updateInterval.Tick(Time.unscaledDeltaTime))
				return;
			
			float heatNow = trafficHeatmap.GetHeatUnclamped(vehicle.mover.currentTileIndex);
			
			if (heatNow >= criticalTrafficHeat) {
				if (honkCooldown <= 0f) {
					// The vehicle id is passed as the honk's seed.
					honkSource.seed = vehicle.id;
					honkSource.Queue();
					IncreaseCooldown();
				} else {
					// The cooldown only drains on critical checks, by that frame's scaled delta
					// time.
					honkCooldown = Mathf.Max(0f, honkCooldown - Time.deltaTime);
				}
			} else {
				honkSource.Stop();
			}
		}

		private void IncreaseCooldown() {
			honkCooldown = UnityEngine.Random.Range(honkDelay.minValue, honkDelay.maxValue);
		}
	}
}
