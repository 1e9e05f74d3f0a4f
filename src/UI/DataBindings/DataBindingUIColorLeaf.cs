/*
 * Copies the normal, hover and click colors from a bound UIColorVariationProvider into a
 * VisualController, always using variation 0. Updates are skipped while the binding or its value
 * is null, so the previous colors remain. In the editor, OnValidate fills the controller from the
 * same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/UI Color Leaf")]
    public class DataBindingUIColorLeaf : DataBindingLeaf
    {
        public ProjectAutomata.VisualController controller;

        public void OnValidate()
        {
            if (controller == null)
                controller = GetComponent<ProjectAutomata.VisualController>();
        }

        protected override void UpdateLeaf()
        {
            if (dataBinding == null || dataBinding.cachedObject == null)
                return;

            ProjectAutomata.UIColorVariationProvider p = (ProjectAutomata.UIColorVariationProvider) cachedObject;
            // GetVariation is called once for each color, with the same arguments each time.
            controller.NormalColor = p.GetVariation(0, null).normal;
            controller.HoverColor = p.GetVariation(0, null).hover;
            controller.ClickColor = p.GetVariation(0, null).click;
        }

        public override bool AcceptsType(System.Type type)
        {
            return typeof(ProjectAutomata.UIColorVariationProvider).IsAssignableFrom(type);
        }
    }
}
