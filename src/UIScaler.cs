/*
 * Applies one scale factor to every CanvasScaler under uiRoot except those listed in
 * excludedScalers. Awake collects the scalers, inactive ones included. Update reapplies each frame
 * either the override value or the game's UI scale option times baseScaleFactor, e.g. 1.5 × 1 =
 * 1.5.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class UIScaler : MonoBehaviour
    {
        public GameObject uiRoot;
        public bool uiScaleOverride;
        public float scaleOverrideValue;

        [Header("RUNTIME")]
        public Canvas[] canvases;
        public CanvasScaler[] canvasScalers;
        public CanvasScaler[] excludedScalers;

        public float baseScaleFactor = 1f;

        public void Awake()
        {
            canvases = uiRoot.GetComponentsInChildren<Canvas>(true);
            canvasScalers = uiRoot.GetComponentsInChildren<CanvasScaler>(true)
                .Select(c => c.GetComponent<CanvasScaler>())
                .Where(c => c != null && System.Array.IndexOf(excludedScalers, c) == -1)
                .ToArray();

            // Applied at once so the first frame already uses the chosen scale.
            Update();
        }

        public void Update()
        {
            foreach(CanvasScaler scaler in canvasScalers)
            {
                scaler.scaleFactor = uiScaleOverride ? scaleOverrideValue : GameOptions.uiScale * baseScaleFactor;
            }
        }
    }
}
