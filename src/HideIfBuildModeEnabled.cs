/*
 * Hides a canvas group while the chosen build mode is active and shows it otherwise. It rechecks
 * that mode's enabled flag every frame, so the panel follows mode switches without needing events.
 */
namespace ProjectAutomata {
    using UnityEngine;

    public class HideIfBuildModeEnabled : MonoBehaviour
    {
        public BuildModeType type;
        public CanvasGroup canvasGroup;

        public enum BuildModeType
        {
            Buildings,
            Networks
        }

        // Update is called once per frame
        public void Update()
        {
            var enabled = false;
            switch (type)
            {
                case BuildModeType.Buildings:
                    enabled = BuildBuildingMode.instance.enabled;
                    break;
                case BuildModeType.Networks:
                    enabled = BuildModeConnectivityNetwork.instance.enabled;
                    break;
                default:
                    break;
            }
            // Alpha 0 with raycasts and interaction turned off hides the group and stops it from
            // catching clicks, without deactivating any GameObject.
            canvasGroup.alpha = enabled?0:1;
            canvasGroup.blocksRaycasts = canvasGroup.interactable = !enabled;
        }
    }
}
