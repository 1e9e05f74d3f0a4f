using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {

	public class VehicleAudio : VehicleBehaviour, IVehicleMainThreadUpdate {
		
		LazyComponentRef<IMover> _mover;
		LazyComponentRef<ProximityBasedAudioSource> _audioSource;
		
		/// <summary>
		/// Minimum speed for the driving loop to play.
		/// </summary>
		public float movementThreshold = 0.1f;
		
		/// <summary>
		/// When speed is above threshold and volume reaches 1, no further volume increases happen.
		/// </summary>
		public float fullVolume = 1f;
		
		private IMover mover => _mover.Get(this);
		private ProximityBasedAudioSource audioSource => _audioSource.Get(this);

		public void MainThreadUpdate() {
			var speed = mover.currentMovementSpeed;

			// Below the threshold the source is muted but stays queued, so it keeps its slot.
			if (speed < movementThreshold) {
				audioSource.volume = 0;
			}
			else {
				// Queued only when needed, so a source that is already queued is not queued again
				// every update.
				if(!audioSource.isQueued)
					audioSource.Queue();
				
				audioSource.volume = fullVolume;
			}
		}
	}
}
