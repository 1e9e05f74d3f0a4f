/*
 * Shows or hides registered level-of-detail components from the camera zoom. A component is
 * visible only while the zoom is below its threshold, which is its own minZoom when customZoom is
 * set and globalMinZoom otherwise. Update re-evaluates every component only when the zoom has
 * changed since the last check, and Register evaluates a new component at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public class ComponentLodManager : ManagerBehaviour<ComponentLodManager>
    {
        private List<IComponentLod> _lods = new List<IComponentLod>();
        private float lastZoom;
        public float globalMinZoom;

        void Update()
        {
            float currentZoom = GetZoom();
            if (currentZoom != lastZoom)
            {
                foreach (var lod in _lods)
                {
                    UpdateVisibility(lod, currentZoom);
                }
                lastZoom = currentZoom;
            }
        }

        private void UpdateVisibility(IComponentLod lod, float zoom)
        {
            // With a threshold of 0.6, zoom 0.7 hides the component and zoom 0.5 shows it. The
            // setter is called only when the state actually flips.
            var lodZoom = !lod.customZoom ? globalMinZoom : lod.minZoom;
            if (lod.visible && lodZoom <= zoom)
            {
                lod.visible = false;
            }

            else if (!lod.visible &&  lodZoom > zoom)
            {
                lod.visible = true;
            }
        }
        
        float GetZoom()
        {
            var lockedCameraMode = CameraManager.instance.activeMode as LockedCameraMode;
            if (lockedCameraMode == null)
            {
                // Outside LockedCameraMode the zoom counts as 0, so every component with a
                // positive threshold becomes visible.
                return 0;
            }
            return lockedCameraMode.normalizedZoom;
        }
        
        public void Register(IComponentLod componentLod)
        {
            _lods.Add(componentLod);
            UpdateVisibility(componentLod, GetZoom());
        }

        public void UnRegister(IComponentLod componentLod)
        {
            _lods.Remove(componentLod);
        }
    }
}
