/*
 * Gathers every map overlay in the active scene when the manager wakes, keyed by id, and controls
 * which ones are visible. After the world is ready, each overlay is initialized and the ones saved
 * as visible are shown; serialization writes the visible ids back to the saved list. ShowOverlay
 * hides the others first, so turning one on through Update's keyboard toggles hides the rest.
 * PollutionOverlay copies its flag into a heatmap setting of a post-processing profile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class MapOverlayManager : ManagerBehaviour<MapOverlayManager>, ILateWorldReadyListener
    {
        /// <summary>
        /// Filled once in Awake; Dictionary.Add throws if two overlays in the scene share an id.
        /// </summary>
        private Dictionary<string, IMapOverlay> _overlays = new Dictionary<string, IMapOverlay>();
        /// <summary>
        /// Ids of overlays that were visible when saved; read once in OnLateWorldBecameReady, then
        /// set to null until OnSavegameSerialize rebuilds it.
        /// </summary>
        [SavegameSerialized]
        private List<string> _savegameVisibleOverlays = new List<string>();

        public Dictionary<string, IMapOverlay>.ValueCollection overlays => _overlays.Values;

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            foreach (var idOverlayPair in _overlays)
            {
                var id = idOverlayPair.Key;
                var overlay = idOverlayPair.Value;

                // Each overlay is initialized before it may be shown; this path skips
                // ShowOverlay's exclusivity, so several saved overlays can come back visible
                // together.
                overlay.Initialize();

                if (_savegameVisibleOverlays.Contains(id))
                    overlay.Show();
            }

            _savegameVisibleOverlays = null;
        }

        public void ShowOverlay(string id)
        {
            var overlay = GetOverlay(id);

            // An unknown id leaves overlay null and the condition true, so every overlay is hidden
            // and nothing is shown; an already visible overlay is left as is.
            if (!(overlay?.isVisible ?? false))
            {
                HideAllOverlays();
                overlay?.Show();
            }
        }

        public void HideOverlay(string id)
        {
            var overlay = GetOverlay(id);

            if (overlay?.isVisible ?? false)
                overlay?.Hide();
        }

        public void HideAllOverlays()
        {
            foreach (var idOverlayPair in _overlays)
            {
                if (idOverlayPair.Value.isVisible)
                    idOverlayPair.Value.Hide();
            }
        }

        public void ShowOverlayExclusive(string id)
        {
            HideAllOverlays();
            // Unlike ShowOverlay alone, this re-shows an overlay that was already visible, because
            // it is hidden first.
            ShowOverlay(id);
        }

        public bool IsOverlayVisible(string id)
        {
            return GetOverlay(id)?.isVisible ?? false;
        }

        private IMapOverlay GetOverlay(string id)
        {
            IMapOverlay overlay = null;

            _overlays.TryGetValue(id, out overlay);

            return overlay;
        }

        private void Awake()
        {
            Scene activeScene = SceneManager.GetActiveScene();

            foreach (GameObject rootObject in activeScene.GetRootGameObjects())
            {
                foreach (IMapOverlay overlay in rootObject.GetComponentsInChildren<IMapOverlay>())
                {
                    _overlays.Add(overlay.id, overlay);
                }
            }
        }

        private void Update()
        {
            // While text is typed into the UI, key presses don't toggle overlays.
            if (Utils.IsInputtingTextToUI())
                return;

            foreach (var idOverlayKvp in _overlays)
            {
                if (idOverlayKvp.Value.toggleButton && 
                    InputManager.GetButtonDown(idOverlayKvp.Value.toggleButton))
                {
                    var isVisible = IsOverlayVisible(idOverlayKvp.Key);

                    if (!isVisible)
                    {
                        ShowOverlay(idOverlayKvp.Key);
                    }
                    else
                        HideOverlay(idOverlayKvp.Key);
                }
            }
        }

        public void OnSavegameSerialize()
        {
            _savegameVisibleOverlays = _overlays
                .Where(kv => kv.Value.isVisible)
                .Select(kv => kv.Key)
                .ToList();
        }
    }

    public class PollutionOverlay : MapOverlayBase
    {
        public PostProcessVolume overlaysVolume;

        public override void Initialize()
        {
            base.Initialize();

            // This runs after the base call, so the heatmap's visible override receives the
            // current _isVisible; Show and Hide below repeat it after changing the flag.
            overlaysVolume.profile.GetSetting<PollutionHeatmap>().visible.Override(_isVisible);
        }

        public override void Show()
        {
            base.Show();

            overlaysVolume.profile.GetSetting<PollutionHeatmap>().visible.Override(_isVisible);
        }

        public override void Hide()
        {
            base.Hide();

            overlaysVolume.profile.GetSetting<PollutionHeatmap>().visible.Override(_isVisible);
        }
    }
}
