/*
 * Assigns a bound Texture to a RawImage. Updates are skipped while the binding or its cached value
 * is null, so the previous texture stays on screen.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/UGUI Texture Leaf")]
    public class DataBindingUGUITextureLeaf : DataBindingLeaf
    {
        public RawImage image;

        public void OnValidate()
        {
            if (image == null)
                image = GetComponent<RawImage>();
        }

        protected override void UpdateLeaf()
        {
            if (dataBinding == null || dataBinding.cachedObject == null)
                return;

            image.texture = (Texture) cachedObject;
        }

        public override bool AcceptsType(System.Type type)
        {
            // Only Texture and its subclasses can be bound.
            return typeof(Texture).IsAssignableFrom(type);
        }
    }
}
