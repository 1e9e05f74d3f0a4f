/*
 * Formats a bound value as text and passes it to the subclass's SetText. Numbers get a numeric
 * format and all other values use ToString. After that, the empty fallback, the prefix and suffix,
 * and optional upper-casing are applied in that order. Updates are skipped while the binding or
 * its value is null.
 */
using System;
using UI.DataBindings;
using UnityEngine;

namespace UI.DataBindings
{
    public abstract class DataBindingTextLeafBase<TText> : DataBindingLeaf
    {
        public string showTextOnEmpty;
        public string preConcatText;
        public string postConcatText;
        public bool allCaps;
        public bool cutDecimalsOnNumerics;

        public TText text;

        public void OnValidate()
        {
            if (text == null)
                text = GetComponent<TText>();
        }

        protected override void UpdateLeaf()
        {
            if (dataBinding == null || dataBinding.cachedObject == null)
                return;

            string val = string.Empty;
            if (cachedObject != null)
            {
                if (typeof(float) == targetType)
                {
                    // The "0." format rounds to a whole number, so 3.6 becomes "4". The "n" format
                    // keeps two decimals and adds group separators.
                    val = string.Format(cutDecimalsOnNumerics
                        ? "{0:0.}"
                        : "{0:n}", (float) cachedObject);
                }
                else if (typeof(double) == targetType)
                {
                    val = string.Format(cutDecimalsOnNumerics
                        ? "{0:0.}"
                        : "{0:n}", (double) cachedObject);
                }
                else
                {
                    val = cachedObject.ToString();
                }
            }

            // The fallback is applied before concatenation, so the prefix and suffix wrap it too.
            if (string.IsNullOrEmpty(val))
                val = showTextOnEmpty;

            val = preConcatText + val + postConcatText;

            // Upper-casing comes last, so it also affects the prefix, the suffix and the fallback.
            if (allCaps)
                val = val.ToUpper();

            SetText(val);
        }

        protected abstract void SetText(string text);
    }
}
