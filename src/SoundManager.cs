/*
 * Persistent singleton that plays one-shot sounds through a pool of AudioSource child objects and
 * manages an AudioMixer snapshot stack. Every PlayOneShot overload takes a pooled source and
 * starts it. A coroutine then waits until the source stops, resets its volume and pitch, and
 * returns it to the pool. The string overload resolves a key through the UI or build-mode clip
 * set. Snapshot calls transition over 0.5 seconds to the top of the stack, or to the default
 * snapshot when the stack is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace ProjectAutomata {
	public class SoundManager : MonoBehaviour {
		public enum SoundClipSets {
			UI = 0,
			BuildMode = 1
		}

		public SoundManagerClipSet clipSetUI;

		public SoundManagerClipSet clipSetBuildMode;

		private ObjectPool<AudioSource> audioSourcePool;

		public AudioMixerSnapshot defaultSnapshot;
		public AudioMixerSnapshot buildingPanelSnapshot;
		public AudioMixerSnapshot[] speedSnapshots;

		private Stack<AudioMixerSnapshot> mixerStack = new Stack<AudioMixerSnapshot>();

		private static SoundManager _instance;
		public static SoundManager Instance => _instance;

		/// <summary>
		/// The first instance is kept across scene loads; a later one removes only its own
		/// component, not its GameObject.
		/// </summary>
		void Awake() {
			if (_instance == null) {
				_instance = this;
			}

			if (_instance != this) {
				Destroy(this);
			} else {
				DontDestroyOnLoad(gameObject);

				audioSourcePool = new ObjectPool<AudioSource>(() => {
					GameObject go = new GameObject("AudioSource");
					go.transform.parent = transform;
					return go.AddComponent<AudioSource>();
				});
			}
		}

		/// <summary>
		/// Unknown enum values yield null, which the string overload reports as a missing clip set.
		/// </summary>
		private SoundManagerClipSet GetClipSet(SoundClipSets clipSet) {
			switch (clipSet) {
				case SoundClipSets.UI: return clipSetUI;
				case SoundClipSets.BuildMode: return clipSetBuildMode;
				default: return null;
			}
		}
		
		/// <summary>
		/// Logs and returns without playing when no event is given; the position is applied only
		/// when supplied.
		/// </summary>
		public void PlayOneShot(AudioEvent audio, Vector3? position = null, float baseVolume = 1f, int seed = 0) {
			if (audio == null) {
				Debug.LogError("No AudioEvent");
				return;
			}

			AudioSource myAudioSource = audioSourcePool.Get();
			if (position.HasValue) {
				myAudioSource.transform.position = position.Value;
			}
			
			audio.Play(myAudioSource, seed, baseVolume);
			StartCoroutine(ReturnToPoolAfterPlayDone(myAudioSource));
		}

		public void PlayOneShot2D(string clipName, SoundClipSets clipSet, float volume = 1f) {
			PlayOneShot(clipName, clipSet, null, volume);
		}

		/// <summary>
		/// Routes a key lookup to the AudioEvent overload, passing volume as its base volume, with
		/// seed 0.
		/// </summary>
		public void PlayOneShot(string clipName, SoundClipSets clipSet, Vector3? position = null, float volume = 1f) {
			SoundManagerClipSet _clips = GetClipSet(clipSet);
			if (_clips) {
				if (_clips.GetClips().ContainsKey(clipName)) {
					PlayOneShot(_clips.GetClips()[clipName], position, volume);
				} else {
					Debug.LogError("This clip set does not contain given sound name.");
				}
			} else {
				Debug.LogError("No clips for the given clip set!.");
			}
		}

		public void PlayOneShot(AudioClip clip, Vector3? position = null, float volume = 1f) {
			if (clip == null) {
				Debug.LogError("No Clip Provided!");
			}

			AudioSource myAudioSource = audioSourcePool.Get();
			myAudioSource.volume = volume;

			//If position has value, play at position instead.
			if (position.HasValue) {
				myAudioSource.transform.position = position.Value;
				myAudioSource.clip = clip;
				myAudioSource.Play();
			} else {
				//Need to utilize PlayOneShot as recreating at scene position will instantly be purged by audio limiter due to identical
				// clips playing. 
				// Since https://issuetracker.unity3d.com/issues/muting-2d-sounds-instead-of-3d-sounds-when-using-audio-manager-sfx-limiter-feature
				// there seems to be this Warning in terms of sound limiting culling the wrong sounds
				myAudioSource.PlayOneShot(clip);
			}

			StartCoroutine(ReturnToPoolAfterPlayDone(myAudioSource));
		}

		/// <summary>
		/// Hide an AudioSource after it has been done playing, returning it to the PlayOneShot pool so it is usable again.
		/// </summary>
		private IEnumerator ReturnToPoolAfterPlayDone(AudioSource source) {
			// WaitUntil checks once per frame; a source that has stopped, or never started, is
			// recycled at the next check.
			yield return new WaitUntil(() => source.isPlaying == false);

			RecycleAudioSource(source);
			audioSourcePool.Return(source);
		}

		private void RecycleAudioSource(AudioSource source) {
			source.volume = 1f;
			source.pitch = 1f;
		}

		public void ClearSnapshots() {
			mixerStack.Clear();
			defaultSnapshot.TransitionTo(0.5f);
		}

		/// <summary>
		/// Empties the stack and fades to the default before making the given snapshot the only
		/// entry.
		/// </summary>
		public void LoadSnapshot(AudioMixerSnapshot snapshot) {
			ClearSnapshots();
			PushSnapshot(snapshot);
		}

		public void PushSnapshot(AudioMixerSnapshot snapshot) {
			snapshot.TransitionTo(0.5f);
			mixerStack.Push(snapshot);
		}

		/// <summary>
		/// Requires a matching push, since Stack.Pop throws on an empty stack; afterwards the new
		/// top, or the default snapshot, becomes active.
		/// </summary>
		public void PopSnapshot() {
			mixerStack.Pop();
			if (mixerStack.Count > 0) {
				mixerStack.Peek().TransitionTo(0.5f);
			} else {
				defaultSnapshot.TransitionTo(0.5f);
			}
		}

	}
}
