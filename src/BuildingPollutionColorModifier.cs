/*
 * Tints a building's visuals with a fixed colour when the modifier is applied, and removes the
 * tint on reset. It does this by setting or clearing a MaterialPropertyBlock on each Renderer
 * under the building's visualization instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Pollution/Building Pollution Color Modifier")]
    public class BuildingPollutionColorModifier : BuildingPollutionVisualModifier
    {
        public Color color;
        public sealed override void Apply(Building building)
        {
            var list = ListPool<Renderer>.Get();
            GetRenderers(building, list);
            foreach (var renderer in list)
            {
                // Setting a new block on each renderer replaces any property block already set on
                // it.
                var mpb = new MaterialPropertyBlock();
                mpb.SetColor("_Color", color);
                renderer.SetPropertyBlock(mpb);
            }

            ListPool<Renderer>.Return(list);
        }
        public sealed override void Reset(Building building)
        {
            var list = ListPool<Renderer>.Get();
            GetRenderers(building, list);
            foreach (var renderer in list)
            {
                renderer.SetPropertyBlock(null);
            }

            ListPool<Renderer>.Return(list);
        }

        /// <summary>
        /// The list stays empty when the building, its IVisuals component or its visualization
        /// instance is missing, and Apply and Reset then change nothing.
        /// </summary>
        void GetRenderers(Building building, List<Renderer> list)
        {
            if (building == null) return;

            building.GetComponent<IVisuals>()?.visualizationInstance?.GetComponentsInChildren(list);
        }
    }
}
