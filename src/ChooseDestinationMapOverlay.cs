/*
 * Highlights an origin building and optional target buildings by moving them onto the
 * "TransportVisualisation" layer, turning on an overlay camera and overriding the post-processing
 * profile. Hide undoes all three, putting the buildings on the "Default" layer rather than on
 * whatever layer they had before. Show calls Hide first when the overlay is already shown, so the
 * previous buildings are restored before new ones are marked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public class ChooseDestinationMapOverlay : MonoBehaviour
    {
        public static ChooseDestinationMapOverlay instance;
        
        public PostProcessProfile postProcessProfile;
        public Camera overlayCamera;
        
        private int _colorLayer;
        private int _defaultLayer;
        
        private Building _origin;
        private bool _isShown;
        /// <summary>
        /// Own copy of the targets, so Hide restores exactly the buildings Show changed even if the
        /// caller later edits its list.
        /// </summary>
        private readonly List<Building> _targetBuildings = new List<Building>();
        public void Show(Building origin, List<Building> targetBuildings = null)
        {
            if (_isShown)
            {
                Hide();
            }

            _targetBuildings.Clear();
            if (targetBuildings != null)
            {
                _targetBuildings.AddRange(targetBuildings);
            }

            _origin = origin;
            
            // Any transport visualization is hidden while the overlay is open.
            if (TransportVisualizationManager.instance != null)
            {
                TransportVisualizationManager.instance.HideTransport();
            }

            if (overlayCamera != null)
            {
                overlayCamera.gameObject.SetActive(true);
            }

            CameraManager.instance.OverridePostprocessing(postProcessProfile);
            origin.gameObject.SetLayer(_colorLayer);
            
            
            if (targetBuildings != null)
            {
                foreach (var buildingToSnapTo in targetBuildings)
                {
                    buildingToSnapTo.gameObject.SetLayer(_colorLayer);
                }
            }
            _isShown = true;
        }
        

        public void Hide()
        {
            if (!_isShown)
                return;
            
            if (overlayCamera != null)
            {
                overlayCamera.gameObject.SetActive(false);
            }
            
            // Targets are restored only while the origin still exists; otherwise they stay on the
            // overlay layer.
            if (_origin != null && _origin.gameObject != null)
            {
                _origin.gameObject.SetLayer(_defaultLayer);
                foreach (var buildingToSnapTo in _targetBuildings)
                {
                    buildingToSnapTo.gameObject.SetLayer(_defaultLayer);
                }
            }

            _targetBuildings.Clear();
            _origin = null;

            CameraManager.instance.OverridePostprocessing(null);
            _isShown = false;
        }

        void Awake()
        {
            // Layer numbers are looked up here, so Show and Hide rely on Awake having run.
            _colorLayer = LayerMask.NameToLayer("TransportVisualisation");
            _defaultLayer = LayerMask.NameToLayer("Default");
            instance = this;
        }

        void OnDestroy()
        {
            Hide();
            instance = null;
        }
    }
}
