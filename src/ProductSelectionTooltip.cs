/*
 * Runs one of two product pickers held as static instances: the simple one lists a product array
 * given by the caller, and the advanced one lists every product in a chosen category, sorted by
 * name. Each instance registers itself in Awake by its type, loads the product categories ordered
 * by uiOrder and hides itself. The static Open methods store the callback and delegates, fill the
 * product list, show the instance and pin it to an anchor. Picking a product reports it and hides
 * the picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace ProjectAutomata;
public class ProductSelectionTooltip : MonoBehaviour
{
	public class ProductViewModel
	{
		private Func<ProductDefinition, string> _tooltipGetter;
		private Func<ProductDefinition, bool> _enabledGetter;
		public ProductDefinition product { get; set; }
		public SVGImporter.SVGAsset svgIcon => product.svgIcon;
		/// <summary>
		/// Without a tooltip delegate, the product name is shown.
		/// </summary>
		public string tooltip => _tooltipGetter == null ? product.productName : _tooltipGetter(product);
		public bool enabled => _enabledGetter?.Invoke(product) ?? true;
		public ProductViewModel(ProductDefinition product, Func<ProductDefinition, string> tooltipGetter = null, Func<ProductDefinition, bool> enabledGetter = null)
		{
			this.product = product;
			_tooltipGetter = tooltipGetter;
			_enabledGetter = enabledGetter;
		}
	}
	public class CategoryViewModel
	{
		public DataCategory category;
		public bool isSelected;
	}
	/// <summary>
	/// Set in Awake by the instance whose type is ADVANCED, while any other type is stored in
	/// simple. The static methods use these fields, so the matching instance must have run Awake
	/// first.
	/// </summary>
	public static ProductSelectionTooltip advanced;
	public static ProductSelectionTooltip simple;
	public ProductSelectionTooltipType type;
	public List<CategoryViewModel> categories;
	public CategoryViewModel selectedCategory;
	public List<ProductViewModel> currentProducts;
	private Action<ProductDefinition> _onSelected;
	private RectTransform _anchor;
	private Func<ProductDefinition, string> _tooltipGetter;
	private Func<ProductDefinition, bool> _enabledGetter;
	public static void OpenSimple(ProductDefinition[] products, Action<ProductDefinition> onSelected, RectTransform anchor, Func<ProductDefinition, string> tooltipGetter = null, Func<ProductDefinition, bool> enabledGetter = null)
	{
		// A null or empty array returns before anything is set, so no picker opens and the
		// previous callback stays.
		if (products == null || products.Length == 0)
		{
			return;
		}
		// Setup runs first so the product models are created with the new delegates.
		simple.Setup(onSelected, tooltipGetter, enabledGetter);
		simple.OpenSimple(products);
		simple.Anchor(anchor);
	}
	public static void OpenAdvanced(Action<ProductDefinition> onSelected, RectTransform anchor, Func<ProductDefinition, string> tooltipGetter = null, Func<ProductDefinition, bool> enabledGetter = null)
	{
		advanced.Setup(onSelected, tooltipGetter, enabledGetter);
		advanced.OpenAdvanced();
		advanced.Anchor(anchor);
	}
	/// <summary>
	/// Hides both pickers, whichever one is open.
	/// </summary>
	public static void Close()
	{
		simple.CloseInternal();
		advanced.CloseInternal();
	}
	public void SelectCategory(CategoryViewModel categoryToSelect)
	{
		selectedCategory = null;
		foreach (CategoryViewModel category in categories)
		{
			bool selected = category == categoryToSelect;
			category.isSelected = selected;
			if (selected)
			{
				selectedCategory = category;
			}
		}
		UpdateCurrentProducts();
	}
	public void SelectProduct(ProductDefinition product)
	{
		_onSelected(product);
		CloseInternal();
	}
	private void Setup(Action<ProductDefinition> onSelected, Func<ProductDefinition, string> tooltipGetter, Func<ProductDefinition, bool> enabledGetter)
	{
		_onSelected = onSelected;
		_tooltipGetter = tooltipGetter;
		_enabledGetter = enabledGetter;
	}
	private void OpenSimple(ProductDefinition[] products)
	{
		currentProducts = products.Select(CreateProductViewModel).ToList();
		base.gameObject.SetActive(value: true);
	}
	private void OpenAdvanced()
	{
		// selectedCategory is not cleared on close, so reopening shows the products of the last
		// chosen category. Before any category is chosen, the list is empty.
		UpdateCurrentProducts();
		base.gameObject.SetActive(value: true);
	}
	private void Anchor(RectTransform target)
	{
		_anchor = target;
		base.transform.position = target.position;
	}
	private void CloseInternal()
	{
		base.gameObject.SetActive(value: false);
	}
	private void UpdateCurrentProducts()
	{
		if (selectedCategory == null)
		{
			currentProducts = new List<ProductViewModel>();
		}
		else
		{
			// The category's assets are cast to ProductDefinition and sorted by productName, so
			// Wood, Bread, Iron become Bread, Iron, Wood.
			currentProducts = GameData.instance.GetAssetsRO(selectedCategory.category).Cast<ProductDefinition>().Select(CreateProductViewModel).OrderBy((ProductViewModel p) => p.product.productName)
				.ToList();
		}
	}
	private ProductViewModel CreateProductViewModel(ProductDefinition product)
	{
		return new ProductViewModel(product, _tooltipGetter, _enabledGetter);
	}
	private void Awake()
	{
		if (type == ProductSelectionTooltipType.ADVANCED)
		{
			advanced = this;
		}
		else
		{
			simple = this;
		}
		// Categories are loaded only here, so the list reflects the game data present when the
		// picker wakes.
		categories = GameData.instance.GetAssetsRO(typeof(DataCategory), "productCategories").Cast<DataCategory>().Select((DataCategory x) => new CategoryViewModel
		{
			category = x
		})
			.ToList();
		categories.Sort((CategoryViewModel x, CategoryViewModel y) => x.category.uiOrder.CompareTo(y.category.uiOrder));
		// Starts hidden; only the Open methods show it.
		base.gameObject.SetActive(value: false);
	}
	private void Update()
	{
		// Unlike GenericSelectionTooltip, this calls the static Close, which hides both pickers.
		if (Input.GetMouseButtonDown(1) && !Utils.IsPointerOverUI() || _anchor == null || !_anchor.gameObject.activeInHierarchy)
		{
			Close();
		}
		else
		{
			base.transform.position = _anchor.position;
		}
	}
}
