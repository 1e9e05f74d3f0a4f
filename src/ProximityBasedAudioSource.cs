/*
 * Describes an audio event for a proximity-based audio system, holding volume, pitch, loop and
 * priority settings plus state flags. It registers with ProximityBasedAudioSystem while enabled
 * and compares by priority. Queue and Stop only set the isQueued flag; nothing in this class plays
 * sound itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectAutomata
{

	public class ProximityBasedAudioSource : MonoBehaviour, IComparable<ProximityBasedAudioSource>
	{
		/// <summary>
		/// Priority used to determine which audiosources to prefer if options are limited.
		/// </summary>
		public float priority;

	    public int seed { get; set; }

	    /// <summary>
		///     Determines whether the behaviour is visible.
		///     Needed for updating priority system.
		/// </summary>
		public bool isVisible { get; internal set; }

        public bool isFadingOut { get; set; }
        public bool isFadingIn { get; set; }

		public bool isPlaying { get; set; }
	    public bool isQueued { get; set; }

		[GameDataObjectProperty(typeof(AudioEvent))]
		public AudioEvent audioEvent;
		[Range(0, 1)]
		public float volume = 1;
		public float pitch = 1;

		public bool queueOnAwake = true;

		public bool loop = true;

		protected virtual void Awake()
		{
			// With queueOnAwake set, the source is flagged as queued in Awake, which runs before
			// OnEnable registers it.
			if (queueOnAwake) {
				Queue();
			}

		}

		[ContextMenu("Queue")]
		public void Queue()
		{
			isQueued = true;
		}

		public void Stop()
		{
			isQueued = false;
		}

        // ----------------------------------------------------------------------
        // Priority Stuff
        // ----------------------------------------------------------------------

		private void OnEnable()
		{
			// The null-conditional call skips registration when no system instance exists yet.
			ManagerBehaviour<ProximityBasedAudioSystem>.instance?.Register(this);
		}

		private void OnDisable()
		{
			ManagerBehaviour<ProximityBasedAudioSystem>.instance?.UnRegister(this);
		}

		public float Priority {
			get => priority;
			set => priority = value;
		}

        public int CompareTo(ProximityBasedAudioSource other)
        {
            // Orders by priority in ascending order, so a sort puts the lowest priority first;
            // other must not be null.
            return priority.CompareTo(other.Priority);
        }
    }

}
