/*
 * Builds text from a template using the values of every DataBindingTextParameterLeaf on the same
 * object, then hands the result to the subclass's SetText. DataBindingHelper.ParameterizedFormat
 * does the substitution. The parameter leafs are collected once in Awake, and the text is rebuilt
 * every frame from Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.DataBindings
{
    public abstract class DataBindingParameterizedTextLeafBase<TText> : MonoBehaviour
    {
        public TText text;
        [TextArea] public string parameterizedText;

        private DataBindingTextParameterLeaf[] parameterLeafs;

        /// <summary>
        /// In the editor, fills text from the same GameObject when the field is left unassigned.
        /// </summary>
        public void OnValidate()
        {
            if (text == null)
                text = GetComponent<TText>();
        }

        public void Awake()
        {
            parameterLeafs = GetComponents<DataBindingTextParameterLeaf>();
        }

        public void Update()
        {
            UpdateLeaf();
        }

        protected abstract void SetText(string text);

        public void UpdateLeaf()
        {
            Dictionary<string, string> replaceParameters = new Dictionary<string, string>();

            // Keys are lower-cased parameter names. Two leafs whose names differ only by case make
            // Dictionary.Add throw.
            foreach (var parameterLeaf in parameterLeafs)
            {
                string payload = string.Empty;
                if (parameterLeaf.cachedObject != null)
                {
                    // Floats and doubles use the "n" format, so 1234.5 becomes "1,234.50" under
                    // en-US culture. A null value becomes an empty string.
                    if (typeof(float) == parameterLeaf.targetField.fieldPropertyType)
                    {
                        payload = string.Format("{0:n}", (float) parameterLeaf.cachedObject);
                    }
                    else if (typeof(double) == parameterLeaf.targetField.fieldPropertyType)
                    {
                        payload = string.Format("{0:n}", (double) parameterLeaf.cachedObject);
                    }
                    else
                    {
                        payload = parameterLeaf.cachedObject.ToString();
                    }
                }

                string parameterKey = parameterLeaf.parameterName.ToLower();
                replaceParameters.Add(parameterKey, payload);
            }

            SetText(DataBindingHelper.ParameterizedFormat(parameterizedText, replaceParameters));
        }

        public float updateInterval = 0.1f;
    }
}
