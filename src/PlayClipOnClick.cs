/*
 * When this element is clicked, plays its assigned clip through SoundManager at the UI volume;
 * clicks are ignored if no clip is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	public class PlayClipOnClick : MonoBehaviour, IPointerClickHandler {

		public AudioClip clip;

	    public void OnPointerClick(PointerEventData eventData)
	    {
	        if (!clip) { return; }
            
	        SoundManager.Instance.PlayOneShot(clip, null, GameOptions.soundUiVolume);
	    }


	}
}
