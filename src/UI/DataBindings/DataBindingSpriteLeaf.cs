/*
 * Assigns a bound Sprite to a UI Image. Updates are skipped while the binding or its cached value
 * is null, so the previous sprite stays on screen.
 */
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/Sprite Leaf")]
    public class DataBindingSpriteLeaf : DataBindingLeaf
    {
        public Image image;

        public void OnValidate()
        {
            if (image == null)
                image = GetComponent<Image>();
        }

        protected override void UpdateLeaf()
        {
            if (dataBinding == null || dataBinding.cachedObject == null)
                return;

            image.sprite = (Sprite) cachedObject;
        }

        public override bool AcceptsType(System.Type type)
        {
            // Only Sprite and its subclasses can be bound.
            return typeof(Sprite).IsAssignableFrom(type);
        }
    }
}
