/*
 * Labels one key-binding category and lets List.Sort order such views by their category's uiOrder,
 * lowest first.
 */
using System;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    public class KeyBindingCategoryView : MonoBehaviour, IComparable<KeyBindingCategoryView>
    {
        public TMP_Text name;
        /// <summary>
        /// Assigned in code, not stored in the prefab.
        /// </summary>
        [NonSerialized]
        public ButtonCategory category;

        public int CompareTo(KeyBindingCategoryView other)
        {
            return category.uiOrder.CompareTo(other.category.uiOrder);
        }
    }
}
