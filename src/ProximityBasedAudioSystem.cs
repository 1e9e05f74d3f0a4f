/*
 * Keeps a registry of proximity audio sources. It plays the queued sources that are inside the
 * camera view through a small, capped pool of AudioSources. Every updateInterval seconds of
 * unscaled time, Update walks part of the registry round-robin to track which queued sources
 * entered or left the viewport. It then gives pooled AudioSources to visible entries in priority
 * order and fades out the lowest-priority players when more entries want to play than the pool can
 * supply. Fading runs every frame, and an AudioSource goes back to the pool once its fade-out
 * reaches zero. The queued and fading flags live on the source object itself, so the source and
 * its entry must stay in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {

	public class ProximityBasedAudioSystem : ManagerBehaviour<ProximityBasedAudioSystem> {

		[SerializeField]
		private Settings settings;

		/// <summary>
		/// Registration order used by the culling walk; _nodeMap lets UnRegister remove a node
		/// without searching the list.
		/// </summary>
		private readonly LinkedList<ProximityBasedAudioSource> _sources = new LinkedList<ProximityBasedAudioSource>();
		private readonly Dictionary<ProximityBasedAudioSource, ProximitySourceEntry> _entryMap = new Dictionary<ProximityBasedAudioSource, ProximitySourceEntry>();
		private readonly Dictionary<ProximityBasedAudioSource, LinkedListNode<ProximityBasedAudioSource>> _nodeMap = new Dictionary<ProximityBasedAudioSource, LinkedListNode<ProximityBasedAudioSource>>();

		/// <summary>
		/// Cursor of the round-robin culling walk; null means the next walk restarts at the first
		/// source.
		/// </summary>
		private LinkedListNode<ProximityBasedAudioSource> _currentNode;

		/// <summary>
		/// Entries currently ramping; FadeIn and FadeOut move an entry from one list to the other,
		/// so it is in at most one of them at a time.
		/// </summary>
		private readonly List<ProximitySourceEntry> fadingIn = new List<ProximitySourceEntry>();
		private readonly List<ProximitySourceEntry> fadingOut = new List<ProximitySourceEntry>();
		/// <summary>
		/// Visible, queued entries, ordered by the negated comparer so the entry whose source
		/// compares greatest comes first and the tail holds the lowest priority.
		/// </summary>
		private SortedList<ProximitySourceEntry> proximitySourcesOnScreen;
		private ObjectPool<AudioSource> disabledAudioSourcesPool;
		private Transform audioSourceParent;
		/// <summary>
		/// Counts AudioSources ever created; it never goes down, so it caps the pool size at
		/// maxActiveAudioSources.
		/// </summary>
		private int createdAudioSourcesCount;
		private float nextUpdateTime;

		protected void Awake() {
			// The pool is built with CreateNewAudioSource, which yields null once the cap is
			// reached, and with a callback that stops sources handed back.
			disabledAudioSourcesPool = new ObjectPool<AudioSource>(CreateNewAudioSource, s => s.Stop());

			proximitySourcesOnScreen = new SortedList<ProximitySourceEntry>(Comparer<ProximitySourceEntry>.Create(
				(x, y) => -x.CompareTo(y)));
		}

		private void Update() {
			// With updateInterval at (about) zero the full update runs every frame; otherwise the
			// countdown, e.g. 0.5 s at 60 fps, fires on roughly every 30th frame.
			bool doFullUpdateThisFrame = true;
			if (!Mathf.Approximately(settings.updateInterval, 0f)) {
				nextUpdateTime -= Time.unscaledDeltaTime;
				doFullUpdateThisFrame = nextUpdateTime <= 0f;
				if (doFullUpdateThisFrame) {
					nextUpdateTime = settings.updateInterval;
				}
			}

			CameraManager cameraManager = CameraManager.instance;
			var zoomVolumeMult = GetZoomAudioFading(cameraManager);
			if (doFullUpdateThisFrame) {
				// Culling runs first so entries that just became visible are offered an
				// AudioSource in the same pass.
				ManageCulling(cameraManager);
				ManagePrioritization(cameraManager, zoomVolumeMult);
			}
			UpdateFading(zoomVolumeMult);
		}

		/// <summary>
		/// Walks visible entries from highest priority down, starts playback wherever a pooled
		/// AudioSource is free and counts the entries left waiting, then frees capacity from the
		/// tail.
		/// </summary>
		private void ManagePrioritization(CameraManager cameraManager, float zoomFading) {
			int wantedAudioSources = 0;

			foreach (var entry in proximitySourcesOnScreen) {
				bool alreadyPlaying = entry.isPlaying;
				if (!entry.loop && entry.hasAudioSource && !alreadyPlaying && !entry.isFadingOut &&
					!entry.isFadingIn) {
					// This source thought it was playing but it belonged to an audio source that already played that sound and has since
					// been returned to the pool
					entry.isQueued = false;
					FreeAudioSource(entry);
					continue;
				}
				
				// A fresh source starts at volume 0 and fades in; the fade, not this loop, sets
				// its volume.
				if (!alreadyPlaying) {
					if (!CanPlay(entry))
						continue;

					var newAudioSource = disabledAudioSourcesPool.Get();
					if (newAudioSource != null) {
						InitializeAndPlay(entry, newAudioSource);
						FadeIn(entry);
					} else {
						// Pool exhausted: one more entry wants a source.
						wantedAudioSources++;
					}
				} else if (!entry.isFadingIn && !entry.isFadingOut) {
					// Steady players get their volume, pan and pitch refreshed only here; fading
					// entries are updated by UpdateFading.
					UpdateSourceEntry(entry, GetScreenSpacePos(entry, cameraManager), zoomFading);
				}
			}

			// Prioritize everything that wants to play
			wantedAudioSources -= fadingOut.Count;
			// Sources already fading out will soon return to the pool, so they count against the
			// demand. Walking from the lowest-priority end, each playing entry met is faded out
			// and each non-playing entry met just lowers the demand. Example: 3 waiting and 1
			// fading out gives 2; if the last entry is waiting and the one before it is playing,
			// the demand drops to 1 and then, with that fade-out, to 0.
			for (int i = proximitySourcesOnScreen.Count - 1; i >= 0 && wantedAudioSources > 0; i--) {
				var entry = proximitySourcesOnScreen[i];
				if (entry.isPlaying && !entry.isFadingOut) {
					FadeOut(entry);
					wantedAudioSources--;
				} else if (!entry.isPlaying) {
					wantedAudioSources--;
				}
			}
		}

		/// <summary>
		/// Checks at most updateCountPerFrame sources per full update, resuming where the previous
		/// walk stopped. Example: 70 sources with the default 30 take three walks (30, 30, 10); the
		/// last one leaves the cursor null, so the next walk starts over.
		/// </summary>
		private void ManageCulling(CameraManager cameraManager) {
			if (_sources.Count == 0) {
				_currentNode = null;
				return;
			}

			if (_currentNode == null) {
				_currentNode = _sources.First;
			}

			for (int i = 0; i < settings.updateCountPerFrame; ++i) {
				ProximityBasedAudioSource proximitySource = _currentNode.Value;
				Vector3 viewportPos = cameraManager.targetCamera.WorldToViewportPoint(proximitySource.transform.position);
				// The Vector2 conversion drops viewport z, so only x and y are tested against [0,
				// 1]; sources that are not queued count as hidden.
				bool isVisibleNow = IsVisible(viewportPos) && proximitySource.isQueued;

				// Only transitions change the on-screen list, so an entry is not added twice while
				// it stays visible.
				if (isVisibleNow && !proximitySource.isVisible)
					proximitySourcesOnScreen.Add(_entryMap[proximitySource]);
				else if (!isVisibleNow && proximitySource.isVisible)
					ForcedRemovedFromVisible(proximitySource);

				proximitySource.isVisible = isVisibleNow;

				_currentNode = _currentNode.Next;
				if (_currentNode == null) {
					break;
				}
			}
		}

		/// <summary>
		/// Fades out the source's entry and drops it from the on-screen list. Returns false when
		/// the source was not marked visible or its entry is not in the list. A fade already in
		/// fadingOut keeps running after removal.
		/// </summary>
		private bool ForcedRemovedFromVisible(ProximityBasedAudioSource source) {
			if (!source.isVisible)
				return false;

			int index = proximitySourcesOnScreen.IndexOf(_entryMap[source]);
			if (index < 0)
				return false;

			var entry = proximitySourcesOnScreen[index];
			if (!entry.isFadingOut)
				FadeOut(entry);

			proximitySourcesOnScreen.RemoveAt(index);
			return true;
		}

		/// <summary>
		/// Moves each fading entry's fadeTime by deltaTime / fadeDuration and applies it as a
		/// volume multiplier on top of the zoom factor. Example: fadeDuration 0.5 and a 0.1 s frame
		/// step fadeTime by 0.2, so a full fade takes five such frames.
		/// </summary>
		private void UpdateFading(float zoomFading) {
			CameraManager cameraManager = CameraManager.instance;
			// The float.Epsilon floor keeps a fadeDuration of 0 from dividing by zero; the fade
			// then completes within one frame.
			float invFadeDuration = 1f / Mathf.Max(settings.fadeDuration, float.Epsilon);
			
			foreach (var entry in fadingIn) {
				if (entry.isFadingIn) {
					entry.fadeTime = Mathf.Clamp01(entry.fadeTime + Time.unscaledDeltaTime * invFadeDuration);
					entry.isFadingIn = entry.fadeTime < 1f;
					UpdateSourceEntry(entry, GetScreenSpacePos(entry, cameraManager), entry.fadeTime * zoomFading);
				}
			}

			foreach (var entry in fadingOut) {
				if (entry.isFadingOut) {
					entry.fadeTime = Mathf.Clamp01(entry.fadeTime - Time.unscaledDeltaTime * invFadeDuration);
					// Reaching 0 ends the fade-out and hands the AudioSource back to the pool
					// below.
					entry.isFadingOut = entry.fadeTime > 0f;
					Vector2 screenSpacePos = GetScreenSpacePos(entry, cameraManager);
					if (entry.hasAudioSource) {
						UpdateSourceEntry(entry, screenSpacePos, entry.fadeTime * zoomFading);
						if (!entry.isFadingOut) {
							FreeAudioSource(entry);
						}
					} else {
						// An entry without an AudioSource has nothing to fade, so only its flag is
						// cleared.
						entry.isFadingOut = false;
					}
				}
			}

			// Entries are removed only after both loops, so neither list changes while it is being
			// enumerated.
			fadingIn.RemoveAllUnsorted(e => !e.isFadingIn);
			fadingOut.RemoveAllUnsorted(e => !e.isFadingOut);
		}

		private void UpdateSourceEntry(ProximitySourceEntry entry, Vector2 screenSpacePosition, float volumeMultiplier) {
			// When the source reference is gone, the last known volume and pitch are reused so a
			// fading sound keeps its settings.
			float volume = entry.isValid ? entry.proximitySource.volume : entry.lastVolume;
			entry.lastVolume = volume;
			float pitch = entry.isValid ? entry.proximitySource.pitch : entry.lastPitch;
			entry.lastPitch = pitch;
			
			if (entry.audioSource != null) {
				entry.audioSource.volume = volume * volumeMultiplier * GameOptions.soundAmbianceVolume;
				// Viewport x in [0, 1] maps to pan [-1, 1]; x = 0.25 gives -0.5, and off-screen
				// positions clamp to full left or full right.
				entry.audioSource.panStereo = Mathf.Clamp01(screenSpacePosition.x) * 2f - 1f;
				entry.audioSource.pitch = pitch;
			}
		}

		/// <summary>
		/// Attaches the pooled AudioSource, starts the source's audio event with its seed and
		/// caches pitch and volume as fallbacks.
		/// </summary>
		private void InitializeAndPlay(ProximitySourceEntry entry, AudioSource audioSource) {
			entry.audioSource = audioSource;
			ProximityBasedAudioSource proximitySource = entry.proximitySource;
			proximitySource.audioEvent.Play(audioSource, entry.seed);
			entry.lastPitch = proximitySource.pitch;
			entry.lastVolume = proximitySource.volume;
			// Also set loop after audio event has been played once, since they might actually just set the AudioClip directly
			entry.audioSource.loop = entry.proximitySource.loop;
			entry.proximitySource.isPlaying = true;
			
			// Don't let it play immediately
			audioSource.volume = 0f;
		}

		/// <summary>
		/// Gives the AudioSource back to the pool and clears the playing and fading flags; does
		/// nothing for an entry without one.
		/// </summary>
		private void FreeAudioSource(ProximitySourceEntry entry) {
			if (!entry.hasAudioSource)
				return;

			disabledAudioSourcesPool.Return(entry.audioSource);

			entry.audioSource = null;

			entry.proximitySource.isPlaying = false;
			entry.isFadingIn = false;
			entry.isFadingOut = false;
		}

		/// <summary>
		/// Switches an entry from fading in to fading out; fadeTime is kept, so a half-finished
		/// fade-in ramps down from where it stopped.
		/// </summary>
		private void FadeOut(ProximitySourceEntry entry) {
			if (!entry.hasAudioSource)
				return;

			if (entry.isFadingIn) {
				fadingIn.Remove(entry);
				entry.isFadingIn = false;
			}

			entry.isFadingOut = true;
			fadingOut.Add(entry);
		}
		
		/// <summary>
		/// Counterpart of FadeOut; the ramp continues upward from the current fadeTime.
		/// </summary>
		private void FadeIn(ProximitySourceEntry entry) {
			if (!entry.hasAudioSource)
				return;
			
			if (entry.isFadingOut) {
				fadingOut.Remove(entry);
				entry.isFadingOut = false;
			}

			entry.isFadingIn = true;
			fadingIn.Add(entry);
		}
		
		/// <summary>
		/// Pool factory: all AudioSources are added as components to one child GameObject, which is
		/// created on first use.
		/// </summary>
		private AudioSource CreateNewAudioSource() {
			if (createdAudioSourcesCount >= settings.maxActiveAudioSources)
				return null;

			createdAudioSourcesCount++;
			if (audioSourceParent == null) {
				audioSourceParent = new GameObject("Proximity Base Audio Sources").transform;
				audioSourceParent.SetParent(transform, false);
			}

			var audioSource = audioSourceParent.gameObject.AddComponent<AudioSource>();
			audioSource.playOnAwake = false;
			return audioSource;
		}

		/// <summary>
		/// Only the locked camera mode scales volume by zoom. normalizedZoom is inverted before the
		/// curve is evaluated, e.g. 0.25 samples it at 0.75, and the result is clamped to [0, 1];
		/// other modes return 1.
		/// </summary>
		private float GetZoomAudioFading(CameraManager cameraManager) {
			var lockedMode = cameraManager.activeMode as LockedCameraMode;
			if (lockedMode != null) {
				float normalizedZoomToSound = 1f - lockedMode.normalizedZoom;
				return Mathf.Clamp01(settings.zoomVolumeMultiply.Evaluate(normalizedZoomToSound));
			}

			return 1f;
		}

		[Serializable]
		public class Settings {
			[Tooltip("0 - Zoomed max, 1 - Zoomed min")]
			public AnimationCurve zoomVolumeMultiply;
			public int maxActiveAudioSources = 8;
			public float fadeDuration = 0.5f;
			/// <summary>
			/// Seconds between full updates; 0 makes every frame a full update. updateCountPerFrame
			/// bounds how many sources each culling walk visits.
			/// </summary>
			public float updateInterval = 0.5f;
			public int updateCountPerFrame = 30;
		}

		/// <summary>
		/// True only when the source exists and has an audio event, using the event's implicit bool
		/// conversion.
		/// </summary>
		private bool CanPlay(ProximitySourceEntry entry) {
			return entry.proximitySource?.audioEvent;
		}

		/// <summary>
		/// Bounds are inclusive, so a point exactly on a viewport edge counts as visible.
		/// </summary>
		public bool IsVisibleWorld(Vector3 worldPos) {
			Vector2 screenSpacePos = GetScreenSpacePos(worldPos, CameraManager.instance);
			return screenSpacePos.x >= 0 && screenSpacePos.x <= 1 && screenSpacePos.y >= 0 && screenSpacePos.y <= 1;
		}
		
		private bool IsVisible(Vector2 screenSpacePos) {
			return screenSpacePos.x >= 0 && screenSpacePos.x <= 1 && screenSpacePos.y >= 0 && screenSpacePos.y <= 1;
		}

		/// <summary>
		/// Refreshes and caches the viewport position, so entries whose source is gone keep their
		/// last pan.
		/// </summary>
		private Vector2 GetScreenSpacePos(ProximitySourceEntry entry, CameraManager cameraManager) {
			// Always referencing the reference, because this should never be called from another thread
			if (!entry.isValid)
				return entry.lastScreenSpacePosition;
			
			return entry.lastScreenSpacePosition =
				(Vector2) cameraManager.targetCamera.WorldToViewportPoint(entry.proximitySource.transform.position);
		}
		
		private Vector2 GetScreenSpacePos(Vector3 worldPos, CameraManager cameraManager) {
			return (Vector2) cameraManager.targetCamera.WorldToViewportPoint(worldPos);
		}

		/// <summary>
		/// Ignores sources already registered; new ones join the end of the culling order.
		/// </summary>
		internal void Register(ProximityBasedAudioSource source) {
			if (!_entryMap.ContainsKey(source)) {
				_entryMap.Add(source, new ProximitySourceEntry(source));
				_nodeMap[source] = _sources.AddLast(source);
			}
		}

		/// <summary>
		/// Fades out and hides the source before removing it; returns false when it was never
		/// registered.
		/// </summary>
		internal bool UnRegister(ProximityBasedAudioSource source) {
			ForcedRemovedFromVisible(source);
			source.isVisible = false;
			
			LinkedListNode<ProximityBasedAudioSource> node;
			if (!_nodeMap.TryGetValue(source, out node))
				return false;
			_nodeMap.Remove(source);

			// Moves the culling cursor past the removed node so the walk never resumes from a
			// detached node.
			if (_currentNode == node) {
				_currentNode = node.Next;
			}

			_sources.Remove(node);

			_entryMap.Remove(source);
			return true;
		}

		/// <summary>
		/// Restarts the source's current audio event, with the same seed, on the AudioSource of its
		/// on-screen entry; does nothing unless the source is playing.
		/// </summary>
		internal void UpdateSound(ProximityBasedAudioSource source) {
			if (!source.isPlaying)
				return;
			foreach (var entry in proximitySourcesOnScreen) {
				if (entry.proximitySource == source) {
					source.audioEvent.Play(entry.audioSource, entry.seed);
				}
			}
		}

		/// <summary>
		/// Per-source playback state owned by the system; the queued and fading flags read and
		/// write straight through to the source, and ordering comes from the source's own
		/// CompareTo.
		/// </summary>
		private class ProximitySourceEntry : IComparable<ProximitySourceEntry> {

			public readonly ProximityBasedAudioSource proximitySource;
			public float lastVolume;
			public float lastPitch;
			public float fadeTime;
			public Vector2 lastScreenSpacePosition;
			public AudioSource audioSource;

			public ProximitySourceEntry(ProximityBasedAudioSource proximitySource) {
				this.proximitySource = proximitySource;
			}

			public bool isPlaying => hasAudioSource && audioSource.isPlaying;
			public bool isQueued { get => proximitySource.isQueued; set => proximitySource.isQueued = value; }
			public bool isFadingOut { get => proximitySource.isFadingOut; set => proximitySource.isFadingOut = value; }
			public bool isFadingIn { get => proximitySource.isFadingIn; set => proximitySource.isFadingIn = value; }
			public int seed => proximitySource.seed;
			public bool isValid => proximitySource != null;
			public bool hasAudioSource => audioSource != null;
			public bool loop => proximitySource.loop;

			public int CompareTo(ProximitySourceEntry other) {
				return proximitySource.CompareTo(other.proximitySource);
			}
		}
	}
}
