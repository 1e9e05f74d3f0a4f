/*
 * Builds a tree of data categories, each pointing to its parent, and answers membership questions
 * by walking up that chain. A category counts as inside itself and inside every ancestor, and the
 * root of its chain is its top-level category.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Rise of Industry/Category/Data Category")]
    public class DataCategory : ScriptableObject, IGameDataObject
    {
        [Header("Category information")]
        public DataCategory parentCategory;
        public string categoryName;
        public SVGImporter.SVGAsset svgIcon;
        public int uiOrder;

        [Header("GameData identification")]
        [NonLocalizedField]
        public string categoryGroupName;

        public string groupName { get { return categoryGroupName; } }
        /// <summary>
        /// Always null, so a category is never itself filed under another category for
        /// IGameDataObject purposes.
        /// </summary>
        public DataCategory category { get { return null; } }

        /// <summary>
        /// Walks from this category through each parent until the chain ends, returning at the
        /// first match; with C under B under A, C.IsInCategory(A) is true, while A.IsInCategory(C)
        /// is false.
        /// </summary>
        public bool IsInCategory(DataCategory category)
        {
            if (this == category)
                return true;

            for (var cat = parentCategory; cat; cat = cat.parentCategory)
                if (cat == category)
                    return true;

            return false;
        }

        public bool IsInAnyCategory<T>(IEnumerable<T> categories) where T : DataCategory
        {
            foreach (var category in categories)
                if (IsInCategory(category))
                    return true;

            return false;
        }

        /// <summary>
        /// Recurses up to the root: with C under B under A, C returns A, and a category with no
        /// parent returns itself.
        /// </summary>
        public DataCategory TopLevelCategory() => parentCategory?.TopLevelCategory() ?? this ;

    }
}
