/*
 * Tints this object's child renderers with pollutedColor while the sibling
 * HarvesterPollutionEffect reports pollution, and puts back each renderer's original
 * shared-material color when the pollution clears. Awake caches the renderers and their colors in
 * matching order. Once OnEnable registers with the custom update manager, CustomUpdate polls at
 * the RandomAwait interval and rewrites the renderers only when the polluted state has flipped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ProjectAutomata
{
    public class PollutedFieldVisuals : MonoBehaviour, ICustomUpdateble
    {
        #region Variables Declaration

        private HarvesterPollutionEffect _pollutionEffect;
        /// <summary>
        /// Filled once in Awake; index i here is the same renderer as index i in _originalColors.
        /// </summary>
        private List<Renderer> _renderers = new List<Renderer>();

        private bool _wasPolluted = false;


        private Color[] _originalColors;

        /// <summary>
        /// One block shared by every renderer; _Color is set on it just before each
        /// SetPropertyBlock call.
        /// </summary>
        private MaterialPropertyBlock _pollutedMaterialProp;

        public RandomAwait updateInterval;

        public Color pollutedColor;

        #endregion

        #region Operations

        void Awake()
        {
            _pollutionEffect = GetComponent<HarvesterPollutionEffect>();
            GetComponentsInChildren<Renderer>(_renderers);
            _originalColors = new Color[_renderers.Count];
            for (int i = 0; i < _renderers.Count; i++)
            {
                _originalColors[i] = _renderers[i].sharedMaterial.color;
            }
            _pollutedMaterialProp = new MaterialPropertyBlock();
        }

        void OnEnable()
        {
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
        }

        public void CustomUpdate()
        {
            // Uses unscaled time so that the polling rate doesn't depend on game speed.
            if (!updateInterval.Tick(Time.unscaledDeltaTime))
            {
                return;
            }

            // _wasPolluted starts false, so nothing is written until the effect first reports
            // pollution.
            if (_pollutionEffect.isPolluted == _wasPolluted)
            {
                return;
            }

            UpdateRenderers();
            _wasPolluted = _pollutionEffect.isPolluted;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateRenderers()
        {
            for (int i = 0; i < _renderers.Count; i++)
            {
                Renderer renderer = _renderers[i];

                // Decide color
                Color effectiveColor = _pollutionEffect.isPolluted ? pollutedColor : _originalColors[i];


                // Update material          
                _pollutedMaterialProp.SetColor("_Color", effectiveColor);
                // A property block overrides the color on each renderer without changing
                // sharedMaterial, so the cached original colors stay valid.
                renderer.SetPropertyBlock(_pollutedMaterialProp);              
            }
        }

        GameObject ICustomUpdateble.gameObject => gameObject;
        bool ICustomUpdateble.isActiveAndEnabled => isActiveAndEnabled;

        #endregion
    }
}
