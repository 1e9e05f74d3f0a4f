/*
 * Switches a tutorial panel between categories and scrolls to sections within the open one.
 * OpenCategory must run before OpenSection, because sections are taken from the category it
 * stores. It deactivates every category's content, active button and submenus, shows the chosen
 * one's, and scrolls each of its sections back to the top.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace ProjectAutomata
{
    public class TutorialUI : MonoBehaviour
    {
        [Serializable]
        public class TutorialCategory
        {
            public GameObject activeButton;
            public GameObject inactiveButton;
            public GameObject submenus;
            public GameObject content;
            public CategorySection[] sections;
        }

        [Serializable]
        public class CategorySection
        {
            public ScrollRect scrollRect;
            /// <summary>
            /// Normalized vertical scroll position for this section, where 1 is the top and 0 the
            /// bottom, as ScrollRect.verticalNormalizedPosition expects.
            /// </summary>
            public float position;
        }

        public TutorialCategory[] categories;
        private TutorialCategory currentCategory;

        public void OpenCategory(int index)
        {
            TutorialCategory category = categories[index];

            // Every category is reset first, the chosen one included, which is then switched back
            // on below.
            foreach(TutorialCategory c in categories)
            {
                c.content.SetActive(false);
                if (c.activeButton != null)
                {
                    c.activeButton.SetActive(false);
                }
                if (c.inactiveButton != null)
                {
                    c.inactiveButton.SetActive(true);
                }
                if (c.submenus != null)
                {
                    c.submenus.SetActive(false);
                }
            }

            category.content.SetActive(true);
            category.activeButton.SetActive(true);
            category.inactiveButton.SetActive(false);

            if (category.submenus != null)
            {
                category.submenus.SetActive(true);
            }

            currentCategory = category;

            foreach (CategorySection section in currentCategory.sections)
            {
                section.scrollRect.verticalNormalizedPosition = 1.0f;
            }
        }

        public void OpenSection(int index)
        {
            // Until a category has been opened there are no sections to jump to.
            if (currentCategory == null)
            {
                return;
            }

            CategorySection section = currentCategory.sections[index];
            section.scrollRect.verticalNormalizedPosition = section.position;
        }
    }
}
