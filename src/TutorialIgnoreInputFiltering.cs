/*
 * Marker read by TutorialManager: its object, and also its children when applyToChildren is set,
 * stay interactable during the tutorial.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class TutorialIgnoreInputFiltering : MonoBehaviour
    {
        public bool applyToChildren = true;
    }
}
