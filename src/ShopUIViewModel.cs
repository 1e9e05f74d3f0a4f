/*
 * Keeps a list of per-product view models in step with what a shop sells, and is refreshed from
 * Update on every frame. UpdateProducts copies the shop's sold products into a pooled list and
 * sorts them by their combined market and shop modifier, highest first. It then reuses existing
 * view models by index, appending new ones only when there are more products than view models, and
 * refreshes each one's price, modifier and trend. Finally it forces every child data binding to
 * redraw. The list only grows; view models past the current product count are left as they were.
 */
using System.Collections.Generic;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class ShopUIViewModel : MonoBehaviour
	{
		public Shop shop { get; set; }

		public IList<ShopProductViewModel> products =>  m_Products;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "<Pending>")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0069:Disposable fields should be disposed", Justification = "<Pending>")]
		private List<ShopProductViewModel> m_Products = new List<ShopProductViewModel>();

		/// <summary>
		/// Cached so that Sort does not build a new delegate from the method group on every frame.
		/// </summary>
		private System.Comparison<ProductDefinition> _productComparison;

		private void UpdateProducts()
		{
			// Unity's null check, so an unset or destroyed shop skips the whole refresh.
			if (!shop)
			{
				return;
			}

			List<ProductDefinition> list = ListPool<ProductDefinition>.Get();
			foreach (var product in shop.sold)
			{
				list.Add(product);
			}

			if (_productComparison == null)
			{
				_productComparison = ProductComparison;
			}
			list.Sort(_productComparison);

			for (int i = 0; i < list.Count; i++)
			{
				var product = list[i];

				var pricingInfo = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(product);

				ShopProductViewModel shopProductViewModel;
				// The view model at slot i is retargeted to whichever product sorts into position
				// i, so a product can move to another view model when modifiers reorder the list.
				if (i < products.Count)
				{
					shopProductViewModel = products[i];
				}
				else
				{
					// The shop is assigned only when the view model is created.
					shopProductViewModel = new ShopProductViewModel
					{
						shop = shop,
					};
					products.Add(shopProductViewModel);
				}

				shopProductViewModel.product = product;
				shopProductViewModel.price = shop.GetPrice(product, Player.localPlayer);
				// Same sum that ProductComparison sorts on, so the displayed modifiers match the
				// order.
				shopProductViewModel.priceModifier = pricingInfo.modifier + shop.GetShopModifier(product);
				shopProductViewModel.trend = pricingInfo.trend;
			}

			ListPool<ProductDefinition>.Return(list);

			// Bindings are refreshed only when at least one view model exists.
			if (products.Count > 0)
			{
				List<DataBindingLeaf> componentsInChildren = ListPool<DataBindingLeaf>.Get();
				GetComponentsInChildren(componentsInChildren);
				foreach (var databinding in componentsInChildren)
				{
					databinding.ForceUpdate();
				}
				ListPool<DataBindingLeaf>.Return(componentsInChildren);
			}
		}

		private int ProductComparison(ProductDefinition product, ProductDefinition otherProduct)
		{
			var pricingInfoThis = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(product);
			var pricingInfoOther = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(otherProduct);

			var productPriceModifier = pricingInfoThis.modifier + shop.GetShopModifier(product);
			var otherProductPriceModifier = pricingInfoOther.modifier + shop.GetShopModifier(otherProduct);

			// Compares the other product to this one, so larger modifiers sort first; for example,
			// 0.2 sorts before -0.1.
			return otherProductPriceModifier.CompareTo(productPriceModifier);
		}

		public void OpenRecipeBook(ProductDefinition product)
		{
			RecipeBookUI.instance.SelectProduct(product);
		}

		private void Update()
		{
			UpdateProducts();
		}
	}
}
