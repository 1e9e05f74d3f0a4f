/*
 * World option whose entries are a runtime list of assets, optionally ordered by an integer field
 * read through reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/World (dynamic)")]
    public class DynamicWorldOption : WorldOption<Object>
    {
        [Header("Dynamic World Option (\"Values\" will be ignored)")]
        [NonLocalizedField]
        public string typeFullName;
        [NonLocalizedField]
        public string nameField;
        [NonLocalizedField]
        public string uiOrderField;

        List<Object> _assets = new List<Object>();

        /// <summary>
        /// Each access wraps the current list in a new read-only view.
        /// </summary>
        public ReadOnlyList<Object> assets => new ReadOnlyList<Object>(_assets);

        /// <summary>
        /// Replaces the whole list. With an empty list or no uiOrderField, the given order is kept.
        /// </summary>
        public void SetAssets(IEnumerable<Object> assets)
        {
            _assets.Clear();
            _assets.AddRange(assets);
            if (_assets.Count > 0 && !string.IsNullOrEmpty(uiOrderField))
            {
                // The field is looked up on the first asset's runtime type and read from every
                // asset, so all assets are expected to share that int field. If it is missing, the
                // list stays unsorted.
                var field = this.assets[0].GetType().GetField(uiOrderField);
                if (field == null)
                    return;

                _assets.Sort((x, y) => ((int) field.GetValue(x)).CompareTo((int) field.GetValue(y)));
            }
        }
    }
}
