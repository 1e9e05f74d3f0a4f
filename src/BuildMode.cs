/*
 * Shared frame loop for placement modes: _Update asks the subclass to Validate the placement,
 * prices it with GetBuildCost, checks whether the local player can pay, then updates the preview
 * and tooltip and calls Finish when IsBuildingRequested is true. While any such mode is enabled,
 * the materials of the configured resource nodes' visualizations are switched to a faded render
 * mode with reduced alpha, so placement can be seen through them. On disable they are switched
 * back to opaque. The material list is filled only once the world is ready, so a mode enabled
 * before then fades nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class BuildMode : EditMode
    {
        protected abstract void UpdatePreview(bool valid);

        protected abstract string billDescription { get; }

        protected abstract bool Validate(out string str);

        protected abstract double GetBuildCost();

        protected abstract void Finish();

        [GameDataObjectProperty(typeof(ResourceNode))]
        public List<ResourceNode> resourcesToFade;

        /// <summary>
        /// Alpha given to faded materials; 0 hides them fully and 1 keeps them fully visible.
        /// </summary>
        [Range(0f, 1f)] public float resourcesToFadeAlphaWhenBuilding = 0.25f;

        // Caches to avoid expensive and frequent material searching
        private List<Material> _materialsToFade = new List<Material>();

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            InitializeMaterialsToFadeCache();
        }

        /// <summary>
        /// Collects every shared material on every renderer of every visualization of each node in
        /// resourcesToFade; the same material can be added more than once.
        /// </summary>
        private void InitializeMaterialsToFadeCache()
        {
            // A single pooled list is reused for all visualizations and cleared before each fill,
            // so renderers from one object are not counted again.
            List<Renderer> renderers = ListPool<Renderer>.Get();

            foreach (ResourceNode resourceNode in resourcesToFade)
            {
                List<GameObject> allVisualizations = GameOptions.theme.GetVisualizationProvider(resourceNode)
                    .GetAllVisualizations();

                foreach (GameObject go in allVisualizations)
                {
                    renderers.Clear();
                    go.GetComponentsInChildren<Renderer>(renderers);

                    foreach (Renderer r in renderers)
                    {
                        foreach (Material material in r.sharedMaterials)
                        {
                            // These are shared materials, so later changes reach every object that
                            // uses them.
                            _materialsToFade.Add(material);
                        }
                    }
                }

                ListPool<GameObject>.Return(allVisualizations);
            }

            ListPool<Renderer>.Return(renderers);
        }

        public override void OnEnable()
        {
            base.OnEnable();

            foreach (Material material in _materialsToFade)
            {
                StandardShaderUtils.ChangeRenderMode(material, StandardShaderUtils.BlendMode.Fade);
                Color matColor = material.color;
                // Only the alpha is replaced; the colour channels are kept.
                matColor = new Color(matColor.r, matColor.g, matColor.b, resourcesToFadeAlphaWhenBuilding);
                material.color = matColor;
            }
        }

        public override void OnDisable()
        {
            base.OnDisable();

            foreach (Material material in _materialsToFade)
            {
                StandardShaderUtils.ChangeRenderMode(material, StandardShaderUtils.BlendMode.Opaque);
            }

            SimpleTooltip.CloseTooltip();
        }

        protected override void _Update()
        {
            // An invalid result with a non-null reason shows an invalid-placement tooltip with a
            // red preview; a null reason just closes the tooltip.
            bool valid = Validate(out string str);

            if (valid)
            {
                double calculatedCost = GetBuildCost();
                UpdateTooltipMessage(calculatedCost);
                bool state = Player.localPlayer.Get<IMoneyAgent>().CanPay(calculatedCost);
                UpdatePreview(state);

                if (state)
                {
                    // Finish runs only when the placement is valid, affordable and requested.
                    if (IsBuildingRequested())
                    {
                        Finish();
                    }
                }
                else
                {
                    UpdateTooltip(LocalizedTextTable.instance.cannotAfford);
                }
            }
            else
            {
                if (str != null)
                {
                    UpdatePreview(false);
                    UpdateTooltip(string.Format(LocalizedTextTable.instance.invalidPlacement, str));
                }
                else
                {
                    SimpleTooltip.CloseTooltip();
                }
            }
        }

        protected virtual void Pay(double calculatedCost)
        {
            // A zero cost or a missing MoneyManager skips the transfer; money goes from the local
            // player to State.
            if (calculatedCost != 0.0 && ManagerBehaviour<MoneyManager>.instance)
            {
                ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.localPlayer.Get<IMoneyAgent>(),
                    State.instance.Get<IMoneyAgent>(), calculatedCost, ManagerBehaviour<MoneyManager>.instance.infrastructureConstructionCategory, World.Pos(MousePos.tileIndex));
            }
        }

        protected virtual void UpdateTooltipMessage(double buildCost)
        {
            UpdateTooltip(Currency.ToString(buildCost));
        }

        protected virtual bool IsBuildingRequested()
        {
            // By default a left click counts as a request, unless the pointer is over UI.
            return Input.GetMouseButtonDown(0) && !Utils.IsPointerOverUI();
        }
    }
}
