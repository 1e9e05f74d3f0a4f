/*
 * Plays its clip once through SoundManager on wake; SoundManager must already exist.
 */
using UnityEngine;

namespace ProjectAutomata {
	public class SoundManagerPlaySoundOnAwake : MonoBehaviour {
		public AudioClip clip;

		void Awake() {
			SoundManager.Instance.PlayOneShot(clip);
		}
	}
}
