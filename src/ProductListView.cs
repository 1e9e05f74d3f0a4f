/*
 * Builds a selectable list of product categories from game data on Awake and keeps currentProducts
 * filled with the products of the selected category; SelectCategory is the one place that changes
 * the selection.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace ProjectAutomata
{
    public class ProductListView : MonoBehaviour
    {
        [Header("UI Bindings")]
        public Category[] categories;
        public ProductDefinition[] currentProducts;

        [System.Serializable]
        public class Category
        {
            public DataCategory dataCategory;
            public bool isSelected;
        }

        public void Awake()
        {
            categories = GameData.instance.GetAssets<DataCategory>("productCategories")
                .Select(c => new Category()
                {
                    dataCategory = c,
                    isSelected = false
                })
                .ToArray();

            // Starts with the first category selected, so at least one product category must exist
            // or this indexing throws.
            SelectCategory(categories[0]);
        }

        public void SelectCategory(Category cat)
        {
            foreach(var c in categories)
            {
                c.isSelected = false;
            }

            cat.isSelected = true;
            currentProducts = GameData.instance.GetAssets<ProductDefinition>(cat.dataCategory)
                        .ToArray();
        }
    }
}
