/*
 * Colours the game speed buttons to match the current speed level and plays the pause button
 * animation only at level -1. It refreshes when the world becomes ready, after taking colours from
 * the theme, and on every level change reported by SpeedControls, which it subscribes to in Start
 * and leaves in OnDestroy.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class SpeedControlsViewModel : MonoBehaviour, IWorldReadyListener
    {
        public Color activeColor;
        public Color normalColor;
        private SVGImage[] _speedButtons;
        public string themeKey;
        public LoopAnimationController pauseButton;

        private void UpdateButtons(int level)
        {
            if (_speedButtons == null)
            {
                // Collected once, including inactive children; buttons added later are not
                // coloured.
                _speedButtons = GetComponentsInChildren<SVGImage>(true);
            }

            for (int i = 0; i < _speedButtons.Length; i++)
            {
                // Buttons up to the level are active: level 1 colours buttons 0 and 1, and level
                // -1 leaves all of them normal.
                _speedButtons[i].color = i > level ? normalColor : activeColor;
            }

            pauseButton.enabled = level == -1;
        }

        public void SetLevel(int level)
        {
            SpeedControls.instance.SetLevel(level, true);
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            Theme theme = GameOptions.theme;
            if (theme != null)
            {
                UIColorVariationProvider colors = theme.GetUIColorProvider(themeKey);
                if (colors != null)
                {
                    activeColor = colors.GetVariation(0).active;
                    normalColor = colors.GetVariation(0).normal;
                }
            }

            UpdateButtons(SpeedControls.instance.level);
        }

        private void Start()
        {
            SpeedControls.instance.onLevelChangeEvent += OnLevelChange;
        }
        
        private void OnDestroy()
        {
            // The Unity object test skips unsubscribing when SpeedControls has already been
            // destroyed.
            if (SpeedControls.instance)
            {
                SpeedControls.instance.onLevelChangeEvent -= OnLevelChange;
            }
        }

        private void OnLevelChange(int level)
        {
            UpdateButtons(level);
        }
    }
}
