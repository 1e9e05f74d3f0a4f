/*
 * Tracks a minimized or maximized flag for bindings; each enable resets it to maximizeDefault, and
 * ToggleMinimize flips it.
 */
namespace ProjectAutomata {
    using UnityEngine;

    public class MinimizeMaximizeUI : MonoBehaviour
    {
        public bool maximizeDefault;
        public bool maximize { get; set; }

        private void OnEnable()
        {
            maximize = maximizeDefault;
        }

        public void ToggleMinimize()
        {
            maximize = !maximize;
        }
    }
}
