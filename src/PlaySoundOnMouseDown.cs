/*
 * Plays the interface tap sound from the AudioManager on the object named Managers whenever this
 * UI element receives a pointer down.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class PlaySoundOnMouseDown : MonoBehaviour, IPointerDownHandler
    {
        public AudioClip tapClip;

        // Use this for initialization
        public void Awake()
        {
            // Overwrites any clip assigned in the inspector.
            tapClip = GameObject.Find("Managers").GetComponent<AudioManager>().interfaceTapClip;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (tapClip != null)
            {
                Utils.GetOrAddComponent<AudioSource>(Camera.main).PlayOneShot(tapClip);
            }
        }
    }
}
