using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// A generic script which will toggle the active state of a target object if the current player has a particular unlock.
    /// </summary>
    public class ToggleOnPlayerUnlockState : MonoBehaviour
    {
        /// <summary>
        /// Game object whose state is to be controlled by toggle
        /// </summary>
        public GameObject target;
        
        /// <summary>
        /// Set active state when player has unlock or has not.
        /// </summary>
        public bool invert;

        /// <summary>
        /// which unlock to monitor
        /// </summary>
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public TechTreeUnlock unlock;

        /// <summary>
        /// Continously monitors the player unlock condition and toggles visibility.
        /// </summary>
        public void Update()
        {
            // Checked every frame against the local player, so changes show without an event
            // subscription.
            var isActive = Player.localPlayer.techTree.IsUnlocked(this.unlock);
            // With invert, the target is shown only while the unlock is missing.
            if (this.invert) isActive = !isActive;
            this.target.SetActive(isActive);
        }
    }
}
