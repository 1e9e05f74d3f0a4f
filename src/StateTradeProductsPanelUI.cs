/*
 * Shows one product category at a time, listing its products with their global market prices.
 * Awake loads the product categories and wraps each in a CategoryViewModel. It sorts them by
 * uiOrder, selects the first one and subscribes to the market's price updates. Selecting a
 * category marks it as the only selected entry, rebuilds the product view models from that
 * category's assets, refreshes the bound list and restarts the content animation. Price updates,
 * and re-enabling the component, rewrite prices in place. Modifier and trend are always set to 0
 * and STABLE.
 */
using System;
using System.Collections.Generic;
using ProjectAutomata.Events;
using UnityEngine;
using UI.DataBindings;

namespace ProjectAutomata
{
	public class StateTradeProductsPanelUI : MonoBehaviour
	{
		public AnimationSet contentAnimationSet;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "<Pending>")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0069:Disposable fields should be disposed", Justification = "<Pending>")]
		private List<DataCategory> m_ProductCategories = new List<DataCategory>();
		public DataBindingListLeaf listBinding;

		public List<DataCategory> productCategories => m_ProductCategories;
		public List<CategoryViewModel> categoryViewModels => m_CategoryViewModels;
		public List<GlobalMarketProductViewModel> productViewModels => m_ProductViewModels;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "<Pending>")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0069:Disposable fields should be disposed", Justification = "<Pending>")]
		private List<CategoryViewModel> m_CategoryViewModels = new List<CategoryViewModel>();

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "<Pending>")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0069:Disposable fields should be disposed", Justification = "<Pending>")]
		private List<GlobalMarketProductViewModel> m_ProductViewModels = new List<GlobalMarketProductViewModel>();

		/// <summary>
		/// Static, so all instances share one delegate, created by the first Awake.
		/// </summary>
		private static System.Comparison<CategoryViewModel> _categorySortComparison;

		public void SelectCategory(CategoryViewModel categoryViewModel)
		{
			SelectCategoryInternal(categoryViewModel);
			// Only this public path raises StateCategorySelectEvent; Awake uses the internal
			// method, so the initial selection dispatches no event.
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new StateCategorySelectEvent(categoryViewModel.category));
		}

		private void SelectCategoryInternal(CategoryViewModel categoryViewModel)
		{
			foreach (var item in categoryViewModels)
			{
				// Reference comparison, so at most one entry ends up selected, and none if the
				// argument is not in the list.
				item.isSelected = item == categoryViewModel;
			}

			// The result is a pooled list that is returned at the end of this method, so it must
			// not be kept after that.
			var products = GameData.instance.GetAssets<ProductDefinition>(categoryViewModel.category);

			// The old product view models are discarded rather than reused, because the new
			// category can hold entirely different products.
			productViewModels.Clear();
			foreach (var product in products)
			{
				var pricingInfo = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(product);
				productViewModels.Add(new GlobalMarketProductViewModel
				{
					product = product,
					price = pricingInfo.price,
					priceModifier = 0f,
					trend = PriceTrend.STABLE,
				});
			}

			ListPool<ProductDefinition>.Return(products);

			// The binding is cleared and then forced to update so that it shows the rebuilt
			// productViewModels.
			listBinding.Clear();

			listBinding.ForceUpdate();

			contentAnimationSet.Restart();
		}

		private void OnGlobalMarketPricesUpdated()
		{
			// While disabled, price updates are ignored; OnEnable refreshes prices when the panel
			// is shown again.
			if (!enabled)
			{
				return;
			}
			UpdateProducts();
		}

		private void UpdateProducts()
		{
			foreach (var productViewModel in productViewModels)
			{
				var product = productViewModel.product;
				var pricingInfo = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(product);
				productViewModel.price = pricingInfo.price;
				productViewModel.priceModifier = 0;
				productViewModel.trend = PriceTrend.STABLE;
			}
		}

		public void Awake()
		{
			foreach (DataCategory dataCategory in GameData.instance.GetAssetsRO(typeof(DataCategory), "productCategories"))
			{
				productCategories.Add(dataCategory);
			}

			foreach (var item in productCategories)
			{
				categoryViewModels.Add(new CategoryViewModel
				{
					category = item,
				});
			}
			if (_categorySortComparison == null)
			{
				_categorySortComparison = (CategoryViewModel x, CategoryViewModel y) => x.category.uiOrder.CompareTo(y.category.uiOrder);
			}
			categoryViewModels.Sort(_categorySortComparison);

			// At least one product category must exist, or indexing the empty list throws.
			SelectCategoryInternal(categoryViewModels[0]);

			// Subscribed in Awake and removed in OnDestroy, so notifications also arrive while the
			// component is disabled; the enabled check filters them.
			ManagerBehaviour<GlobalMarket>.instance.pricesUpdated += OnGlobalMarketPricesUpdated;
		}

		private void OnEnable()
		{
			UpdateProducts();
		}

		private void OnDestroy()
		{
			var market = ManagerBehaviour<GlobalMarket>.instance;
			// Skips unsubscribing when no market instance is left during teardown.
			if (market != null)
			{
				market.pricesUpdated -= OnGlobalMarketPricesUpdated;
			}
		}

		/// <summary>
		/// Exposes the wrapped category's name and icon for binding; SelectCategoryInternal sets
		/// isSelected.
		/// </summary>
		public class CategoryViewModel
		{
			public DataCategory category;
			public bool isSelected;

			public string categoryName => category.categoryName;
			public SVGImporter.SVGAsset icon => category.svgIcon;
		}
	}
}
