/*
 * On a pointer click, plays the override event if set, else the override clip, else the UI click
 * sound, each at the UI volume option.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
	public class SoundManagerOnClick : MonoBehaviour, IPointerClickHandler {
		public AudioClip overrideClip;

		public AudioEvent overrideEvent;
		
		public void OnPointerClick(PointerEventData eventData) {
			if (overrideEvent != null) {
				SoundManager.Instance.PlayOneShot(overrideEvent, baseVolume: GameOptions.soundUiVolume);
			} else if (overrideClip != null) {
				SoundManager.Instance.PlayOneShot(overrideClip, volume: GameOptions.soundUiVolume);
			} else {
				SoundManager.Instance.PlayOneShot(SoundManagerClipSetUI.SOUNDKEY_ONCLICK, SoundManager.SoundClipSets.UI, volume: GameOptions.soundUiVolume);

			}
		}
	}
}
