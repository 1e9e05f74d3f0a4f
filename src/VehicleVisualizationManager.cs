/*
 * Decides which material and property block are used by a vehicle's mesh renderer and by the
 * renderer of the product it carries. Override components on the vehicle are collected and sorted
 * in Awake. On an update, each one gets a shared context by ref to fill in override materials and
 * property values; anything left unset falls back to the renderer's original material and no
 * property block. Work happens in MainThreadUpdate only when something is marked dirty and either
 * renderer is visible, so changes on hidden vehicles wait until they are seen.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
    public class VehicleVisualizationManager : VehicleBehaviour, IVehicleMainThreadUpdate
    {
        public struct VehicleVisualizationContext
        {
            public Material vehicleMaterial;
            public Material productMaterial;
            public MaterialPropertyBlock vehiclePropertyBlock;
            public MaterialPropertyBlock productPropertyBlock;

            public Material defaultVehicleMaterial;
            public Material defaultProductMaterial;
            public bool hasProduct;
        }

        /// <summary>
        /// Shared by every vehicle and cleared at the start of each update, so values written for
        /// one vehicle never carry into the next.
        /// </summary>
        private static MaterialPropertyBlock _vehiclePropertyBlockCache;
        private static MaterialPropertyBlock _productPropertyBlockCache;

        private VehicleProductVisualization _productVisualization;

        private List<VehicleFadingOverrideVisualsBase>
            _visuals = new List<VehicleFadingOverrideVisualsBase>();

        protected Renderer _vehicleRenderer;
        protected Renderer _productRendererCache;
        protected Material _productMaterialCache;
        /// <summary>
        /// The renderer's material as found in Awake, restored whenever no override supplies a
        /// material.
        /// </summary>
        protected Material _vehicleMaterialCache;

        /// <summary>
        /// Starts true so the first visible update applies the visuals.
        /// </summary>
        private bool _isDirty = true;

        protected void Awake()
        {
            if (_vehiclePropertyBlockCache == null)
            {
                _vehiclePropertyBlockCache = new MaterialPropertyBlock();
            }

            if (_productPropertyBlockCache == null)
            {
                _productPropertyBlockCache = new MaterialPropertyBlock();
            }

            _productVisualization = gameObject.GetComponent<VehicleProductVisualization>();

            _vehicleRenderer = GetComponentInChildren<MeshRenderer>();
            _vehicleMaterialCache = _vehicleRenderer.sharedMaterial;

            if (_productVisualization)
            {
                _productVisualization.onVisualizationUpdate += ProductVisualizationUpdateInternal;
            }

            gameObject.GetComponents(_visuals);
            // The sort fixes the order in which the visuals see the context in UpdateVisuals.
            _visuals.Sort();

            foreach (var visuals in _visuals)
            {
                visuals.OnVehicleRendererInitialized(_vehicleRenderer);

                visuals.onVisualsChange += MarkDirty;
            }
        }

        protected void OnDestroy()
        {
            // Unsubscribing stops the product visualization and the visual components from calling
            // back into a destroyed manager.
            if (_productVisualization)
            {
                _productVisualization.onVisualizationUpdate -= ProductVisualizationUpdateInternal;
            }

            foreach (var visual in _visuals)
            {
                visual.onVisualsChange -= MarkDirty;
            }
        }

        private void OnEnable()
        {
            MarkDirty();
        }

        private void ProductVisualizationUpdateInternal(GameObject obj)
        {
            // A null or destroyed product object clears both caches, so no product renderer is
            // updated afterwards.
            _productRendererCache = !obj ? null : obj.GetComponentInChildren<Renderer>();
            _productMaterialCache =
                !_productRendererCache ? null : _productRendererCache.sharedMaterial;

            if (_productRendererCache)
            {
                OnProductRendererInitialized(_productRendererCache);
            }

            MarkDirty();
        }

        public void MainThreadUpdate()
        {
            foreach (var visual in _visuals)
            {
                if (visual.AreVisualDirty())
                {
                    _isDirty = true;
                    break;
                }
            }

            // While both renderers are hidden the flag stays set, so the update runs on the first
            // call where either is visible again.
            if (_isDirty && ShouldUpdateVisuals())
            {
                _vehiclePropertyBlockCache.Clear();
                _productPropertyBlockCache.Clear();

                UpdateVisuals();

                _isDirty = false;
            }
        }

        private bool ShouldUpdateVisuals()
        {
            return _vehicleRenderer.isVisible || (_productRendererCache && _productRendererCache.isVisible);
        }

        private void UpdateVisuals()
        {
            var context = new VehicleVisualizationContext
            {
                hasProduct = _productRendererCache != null,
                productMaterial = null,
                productPropertyBlock = _productPropertyBlockCache,
                defaultProductMaterial = _productMaterialCache,
                vehicleMaterial = null,
                vehiclePropertyBlock = _vehiclePropertyBlockCache,
                defaultVehicleMaterial = _vehicleMaterialCache,
            };

            foreach (var visual in _visuals)
            {
                // Passed by ref because the context is a struct; without ref, each visual would
                // fill a copy and its overrides would be lost.
                visual.ApplyVisualizations(ref context);
            }

            // Unity's bool test treats a null or destroyed override as absent, so the cached
            // original material is restored.
            _vehicleRenderer.sharedMaterial = !context.vehicleMaterial
                ? _vehicleMaterialCache
                : context.vehicleMaterial;

            // An empty block is replaced by null, so the renderer is left with no property block
            // rather than an empty one.
            _vehicleRenderer.SetPropertyBlock(context.vehiclePropertyBlock.isEmpty
                ? null
                : context.vehiclePropertyBlock);

            if (_productRendererCache)
            {
                _productRendererCache.sharedMaterial = !context.productMaterial
                    ? _productMaterialCache
                    : context.productMaterial;

                _productRendererCache.SetPropertyBlock(context.productPropertyBlock.isEmpty
                    ? null
                    : context.productPropertyBlock);
            }
        }

        public void MarkDirty()
        {
            _isDirty = true;
        }

        protected void OnProductRendererInitialized(Renderer renderer)
        {
            foreach (var visual in _visuals)
            {
                visual.OnProductRendererInitialized(renderer);
            }
        }
    }
}
