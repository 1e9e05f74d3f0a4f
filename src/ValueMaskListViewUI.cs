/*
 * Turns read-only category and element descriptions into mutable objects for a list view, where
 * each category can be collapsed and each element selected. Initialize replaces the categories
 * list on each call, copying every element's content, user data and starting selection; categories
 * start expanded.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class ValueMaskListViewUI : MonoBehaviour
    {
        /// <summary>
        /// Input only: as a struct it is copied by value, and Initialize only reads from it.
        /// </summary>
        public struct CategoryDescription
        {
            public string name;
            public List<MaskElementDescription> elements;

            public CategoryDescription(string name, List<MaskElementDescription> elements)
            {
                this.name = name;
                this.elements = elements;
            }
        }

        public struct MaskElementDescription
        {
            public UIContent content;
            public object userData;
            public bool selected;

            /// <summary>
            /// Elements start unselected unless selected is passed.
            /// </summary>
            public MaskElementDescription(UIContent content, object userData, bool selected=false)
            {
                this.content = content;
                this.userData = userData;
                this.selected = selected;
            }
        }


        public List<ValueMaskCategory> categories;

        public class ValueMaskCategory
        {
            public string name { get; set; }
            public bool minimized { get; set; }
            public List<ValueMaskElement> elements { get; set; }

            public void ToggleMinimized()
            {
                minimized = !minimized;
            }

        }

        public class ValueMaskElement
        {
            public UIContent content { get; set; }
            public bool selected { get; set; }
            public object userData { get; set; }

            /// <summary>
            /// Name, icon and tooltip read through content, so content must be set before they are
            /// used.
            /// </summary>
            public string name { get { return content.text; } }
            public SVGAsset icon { get { return content.icon; } }
            public string tooltip { get { return content.tooltip; } }            

            public void ToggleSelected()
            {
                selected = !selected;
            }
        }

        public void Initialize(List<CategoryDescription> categoryDescriptions)
        {
            // Capacity matches the description count; one category object is made per description,
            // in the same order.
            categories = new List<ValueMaskCategory>(categoryDescriptions.Count);
            foreach (var cd in categoryDescriptions)
            {
                List<ValueMaskElement> elements = new List<ValueMaskElement>();
                // A fresh element object per description, so toggling selection here leaves the
                // descriptions' selected flags unchanged, while userData stays the same object.
                foreach(MaskElementDescription me in cd.elements)
                {
                    elements.Add(new ValueMaskElement()   { content = me.content, userData = me.userData, selected = me.selected});
                }

                ValueMaskCategory valueMaskCategory = new ValueMaskCategory()
                {
                    name = cd.name,
                    elements = elements
                };
                this.categories.Add(valueMaskCategory);
            }
        }
    }
}
