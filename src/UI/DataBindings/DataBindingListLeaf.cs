using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI.DataBindings
{
    /// <summary>
    /// Keeps one copy of elementPrefab under container for each item of the bound collection, in
    /// the collection's order; each copy's DataBindingListElement hands its item to the leaves
    /// below it.
    /// </summary>
    [AddComponentMenu("DataBindings/Leafs/List Leaf")]
    public class DataBindingListLeaf : DataBindingLeaf
    {
        public DataBindingListElement elementPrefab;

        /// <summary>
        /// This object's transform when not set.
        /// </summary>
        public Transform container;

        public readonly Dictionary<object, DataBindingListElement> representations =
            new Dictionary<object, DataBindingListElement>();

        protected override void UpdateLeaf()
        {
            List<object> items = cachedObject is IEnumerable
                ? ((IEnumerable) cachedObject).Cast<object>().Where(i => i != null).Distinct().ToList()
                : new List<object>();

            foreach (object removed in representations.Keys.Where(k => !items.Contains(k)).ToList())
            {
                if (representations[removed])
                    Destroy(representations[removed].gameObject);
                representations.Remove(removed);
            }

            for (int i = 0; i < items.Count; i++)
            {
                DataBindingListElement element;
                if (!representations.TryGetValue(items[i], out element))
                {
                    element = Instantiate(elementPrefab, container ? container : transform);
                    element.element = items[i];
                    element.gameObject.SetActive(true);
                    representations.Add(items[i], element);
                }

                element.transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Destroys every element, so the next update builds them anew.
        /// </summary>
        public void Clear()
        {
            foreach (DataBindingListElement element in representations.Values)
            {
                if (element)
                    Destroy(element.gameObject);
            }

            representations.Clear();
        }

        public override bool AcceptsType(Type type)
        {
            return typeof(IEnumerable).IsAssignableFrom(type);
        }
    }
}
