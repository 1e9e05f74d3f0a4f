/*
 * Assigns a bound SVGAsset to an SVGImage. Updates are skipped while the binding or its cached
 * value is null, so the last graphic stays on screen.
 */
using System;
using UnityEngine;
using SVGImporter;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/SVG Leaf")]
    public class DataBindingSVGLeaf : DataBindingLeaf
    {
        public SVGImage image;

        public void OnValidate()
        {
            if (image == null)
                image = GetComponent<SVGImage>();
        }

        protected override void UpdateLeaf()
        {
            if (dataBinding == null || dataBinding.cachedObject == null)
                return;

            image.vectorGraphics = (SVGAsset) cachedObject;
        }

        public override bool AcceptsType(System.Type type)
        {
            // Only SVGAsset and its subclasses can be bound.
            return typeof(SVGAsset).IsAssignableFrom(type);
        }
    }
}
