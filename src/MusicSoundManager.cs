/*
 * Plays an intro clip, then loops forever over a shuffled copy of the music clips. One coroutine
 * handles the order of clips, while Update eases the volume towards a target each frame on
 * unscaled time, scaled by the music option. A clip counts as finished as soon as the AudioSource
 * stops. Restarting rebuilds and reshuffles the playlist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectAutomata {
    public class MusicSoundManager : MonoBehaviour {

        public static MusicSoundManager instance { get; private set; }

        [Header("Audio Source")]
        public AudioSource audioSource;

        [Header("Music")]
        public AudioClip introClip;
        public AudioClip[] musicClips;

        [Header("Debug")]
        public AudioClip currentClip;
        public float clipTime;
        public List<AudioClip> playlist;

        private float _targetVolume;
        private float _currentVolume;

        public float fadeInTime = 10;
        public float fadeOutTime = 2;
        private float _fadeTime = 5;
        
        /// <summary>
        /// Each run starts with a fresh fade-in from silence, so every restart fades back in over
        /// fadeInTime.
        /// </summary>
        private IEnumerator PlayAllClipsAsync(AudioClip intro) {

            playlist.Clear();
            foreach (var clip in musicClips) {
                playlist.Add(clip);
            }
            playlist.Shuffle(false);

            _currentVolume = 0;
            _targetVolume = 1;
            _fadeTime = fadeInTime;

            if (intro) {
                PlayClip(intro);
                // Because this waits only for isPlaying to turn false, stopping the source, as
                // NextClip does, moves straight on to the next clip.
                yield return new WaitUntil(() => !audioSource.isPlaying);
            }


            int currentClipIndex = 0;
            while (true) {
                AudioClip clip = null;
                // Null entries are skipped and the index wraps at the end. Each attempt yields one
                // frame, so a run of null entries delays the next clip by that many frames.
                while (clip == null) {
                    clip = playlist[currentClipIndex];
                    currentClipIndex = (currentClipIndex + 1) % playlist.Count;
                    yield return null ;
                }
                
                PlayClip(clip);
                yield return new WaitUntil(() => !audioSource.isPlaying);
            }
        }

        private void PlayClip(AudioClip clip)
        {
            audioSource.clip = clip;
            audioSource.time = 0;
            audioSource.Play();
            currentClip = clip;
        }

        public void RestartFrom(AudioClip clip) {
            StopAllCoroutines();
            StartCoroutine(PlayAllClipsAsync(clip));
        }

        private void Awake() {
            instance = this;
            // Start's coroutine sets this back to 0 at once for the fade-in.
            _currentVolume = audioSource.volume;
        }

        private void Start()
        {
            StartCoroutine(PlayAllClipsAsync(introClip));
        }

        public void Fadeout() {
            // Only the target changes, and the clip keeps playing at zero volume once the fade
            // ends.
            _fadeTime = fadeOutTime;
            _targetVolume = 0;
        }

        void Update()
        {
            if (!Mathf.Approximately(_currentVolume, _targetVolume)) {
                // The step is unscaledDeltaTime / _fadeTime, so a full 0 to 1 fade takes _fadeTime
                // real seconds whatever the time scale; with a fadeInTime of 10 it moves 0.1 per
                // second.
                _currentVolume = Mathf.MoveTowards(_currentVolume, _targetVolume, Time.unscaledDeltaTime / _fadeTime); 
            }
            audioSource.volume = _currentVolume * GameOptions.soundMusicVolume;
        }

        [ContextMenu("Next Clip")]
        public void NextClip()
        {
            audioSource.Stop();
        }
        [ContextMenu("Move to Clip End")]
        public void MoveToClipEnd()
        {
            // Jumps to three seconds before the end, so the next clip starts shortly after.
            audioSource.time = audioSource.clip.length - 3;
        }

        [ContextMenu("Next Clip", true)]
        [ContextMenu("Move to Clip End", true)]
        public bool ValidateMenuItems()
        {
            // Disables both context menu items unless in play mode with the source playing.
            return Application.isPlaying && audioSource && audioSource.isPlaying;
        }

        public void RemoveMusicClip(AudioClip clip) {
            playlist.Remove(clip);
            // Removing the clip that is playing restarts from the intro, and that rebuilds the
            // playlist from musicClips.
            if (currentClip == clip) {
                RestartFrom(introClip);
            }
        }
    }

}
