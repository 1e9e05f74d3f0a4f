/*
 * Maps a bound float from the range min..max onto an Image's fill amount. Updates are skipped
 * while the binding or its value is null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/Percentage Image Fill Leaf")]
    public class DataBindingPercentageImageFillLeaf : DataBindingLeaf
    {
        public float min;
        public float max = 1;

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

            // This is a linear map: with min 0 and max 200, a value of 50 gives 0.25. The quotient
            // is not clamped here, and setting min equal to max makes the divisor zero.
            image.fillAmount = (((float) cachedObject) - min) / (max - min);
        }

        public override bool AcceptsType(System.Type type)
        {
            return typeof(float).IsAssignableFrom(type);
        }
    }
}
