/*
 * Turns a bound value into a boolean and applies it in one of three ways: activating a GameObject,
 * enabling a Behaviour, or swapping an SVG graphic. In BOOL mode the value is cast to bool, and
 * valueOnNull is used when it is null. In NOTNULL mode any non-null value counts as true. Start
 * runs one update right away, and the random update offset is switched off.
 */
using System;
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/Toggle leaf")]
    public class DataBindingToggleLeaf : DataBindingLeaf
    {
        public enum BindType
        {
            EnableDisable,
            Svg,
            EnableDisableComponent
        }

        public enum ToggleType
        {
            BOOL,
            NOTNULL
        }

        [Header("Toggle")] public BindType bindType;

        public ToggleType toggleType;

        [Header("Enable/Disable")] public GameObject enableDisableTarget;

        public Behaviour enableDisableComponentTarget;

        public bool switchEnableDisable;

        [Header("SVG")] public SVGImporter.SVGImage svgTarget;

        public SVGImporter.SVGAsset svgdisplayOnTrue;

        public SVGImporter.SVGAsset svgdisplayOnFalse;

        /// <summary>
        /// The result used in BOOL mode when the bound value is null.
        /// </summary>
        public bool valueOnNull = false;

        protected override bool _randomUpdateOffset
        {
            get { return false; }
        }

        public void Start()
        {
            UpdateLeaf();
        }

        protected override void UpdateLeaf()
        {
            bool booleanValue;
            if (toggleType == ToggleType.BOOL)
            {
                if (cachedObject == null)
                {
                    booleanValue = valueOnNull;
                }
                else
                {
                    // A non-null value that is not a bool makes this cast throw. AcceptsType
                    // limits BOOL mode to bool sources.
                    booleanValue = (bool) cachedObject;
                }
            }
            else
            {
                booleanValue = cachedObject != null;
            }

            switch (bindType)
            {
                case BindType.EnableDisable:
                    // GameObject and component toggling run only in play mode. The SVG case also
                    // runs in the editor.
                    if (!Application.isPlaying)
                        return;

                    // The inversion applies only to the two enable/disable cases, not to the SVG
                    // swap.
                    if (switchEnableDisable)
                        booleanValue = !booleanValue;

                    // Skipped while the parent is inactive in the hierarchy. An object with no
                    // parent always applies the value.
                    if (transform.parent == null || transform.parent.gameObject.activeInHierarchy)
                        enableDisableTarget.SetActive(booleanValue);
                    break;
                case BindType.EnableDisableComponent:
                    if (!Application.isPlaying)
                        return;
                    
                    if (switchEnableDisable)
                        booleanValue = !booleanValue;

                    if (transform.parent == null || transform.parent.gameObject.activeInHierarchy)
                        enableDisableComponentTarget.enabled = booleanValue;
                    break;
                case BindType.Svg:
                    // When the result is true, svgdisplayOnTrue is shown; otherwise
                    // svgdisplayOnFalse.
                    svgTarget.vectorGraphics = booleanValue ? svgdisplayOnTrue : svgdisplayOnFalse;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// NOTNULL mode accepts any type, because only whether the value is null matters.
        /// </summary>
        public override bool AcceptsType(System.Type type)
        {
            if (toggleType == ToggleType.BOOL)
                return typeof(bool).IsAssignableFrom(type);
            return true;
        }
    }
}
