/*
 * Clip set asset for UI sounds, mapping the click, hover and typing keys to their AudioEvents for
 * SoundManager lookups.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu(fileName = "AudioClipNamedSetPA.asset", menuName = "Audio/Audio Clip Set - UI", order = 1)]
	public class SoundManagerClipSetUI : SoundManagerClipSet {
		/// <summary>
		/// The Keyword to speicify the song that plays when the event 
		/// </summary>
		public const string SOUNDKEY_ONCLICK = "OnClick";

		public const string SOUNDKEY_ONHOVER = "OnHover";


		public const string SOUNDKEY_TYPED = "OnTyped";

		public const string SOUNDKEY_FINISHED_TYPING = "OnFinishedTyped";

		public AudioEvent onClick;

		public AudioEvent onHover;
		
		public AudioEvent onType;

		public AudioEvent onFinishTyping;

		/// <summary>
		/// Fills the dictionary once and returns the cached map from then on; Add throws on a
		/// repeated key, so the constants must stay distinct.
		/// </summary>
		public override Dictionary<string, AudioEvent> GetClips() {
			if (clips == null) {
				clips = new Dictionary<string, AudioEvent>();
				
				clips.Add(SOUNDKEY_ONCLICK, onClick);
				clips.Add(SOUNDKEY_ONHOVER, onHover);
				clips.Add(SOUNDKEY_TYPED, onType);
				clips.Add(SOUNDKEY_FINISHED_TYPING, onFinishTyping);
			}

			return clips;
		}
	}
}
