/*
 * Switches a panel between a building view and a product view that sit on the same GameObject.
 * Awake finds both with GetComponent, then selects the first allowed product category with
 * ShowAllProducts switched on. Each Show method records the panel type and clears the other view's
 * category selection, leaving the chosen view's selection as it was.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class ProductionPanelUI : MonoBehaviour
    {
        public enum PanelType
        {
            Buildings,
            Products

        }

        [SerializeField]
        private PanelType panelType;
        private BuildingInfoUIView buildings;
        private ProductInfoUIView products;
        public bool BuildingsShown { get { return true; } }
        public bool ProductsShown { get { return true; } }

        private void Awake()
        {
            buildings = GetComponent<BuildingInfoUIView>();
            products = GetComponent<ProductInfoUIView>();
            InitializeSelectedCategory();
        }

        private void InitializeSelectedCategory()
        {
            // With no allowed categories nothing is selected, and ShowAllProducts keeps its
            // serialized value.
            if (products.allowedCategories.Length == 0)
            {
                return;
            }

            DataCategory firstCategory = products.allowedCategories[0].dataCategory;
            // Switched on before the first category is selected, so later Initialize calls list
            // every product definition, not only produced ones.
            products.ShowAllProducts = true;
            products.SelectCategory(firstCategory);
        }

        public void ShowBuildings()
        {
            panelType = PanelType.Buildings;
            products.SelectCategory(null);
        }

        public void ShowProducts()
        {
            panelType = PanelType.Products;
            buildings.SelectCategory(null);
        }
    }
}
