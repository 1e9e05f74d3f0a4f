/*
 * On pointer enter, plays the override clip or, without one, the UI hover sound, at the UI volume
 * option.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata {
	public class SoundManagerOnHover : MonoBehaviour, IPointerEnterHandler {
		public AudioClip overrideClip;

		public void OnPointerEnter(PointerEventData eventData) {
			if (overrideClip != null) {
				SoundManager.Instance.PlayOneShot(overrideClip, volume: GameOptions.soundUiVolume);
			} else {
				SoundManager.Instance.PlayOneShot(SoundManagerClipSetUI.SOUNDKEY_ONHOVER, SoundManager.SoundClipSets.UI, volume:GameOptions.soundUiVolume);
			}
		}
	}
}
