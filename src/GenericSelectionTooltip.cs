/*
 * Runs a popup picker with three levels: tabs built from the categories passed to Open, the
 * categories that loadCategories returns for the selected tab, and the objects that loadObjects
 * returns for the selected category. Open stores the caller's delegates, builds the tab models and
 * calls SelectTab(0). That call moves on to the first category by uiOrder and then to its objects,
 * so each selection refreshes the level below it. Choosing an object reports it, with the tab
 * index, through onSelected and hides the popup when closeOnSelect is set. While active, Update
 * keeps the popup on its anchor and closes it on a right-click outside UI or once the anchor is
 * gone or inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace ProjectAutomata;
public class GenericSelectionTooltip : MonoBehaviour
{
	/// <summary>
	/// One tab row entry. Its tooltip and icon are read from the category, and the icon falls back
	/// to the top-level category's icon when the category has none.
	/// </summary>
	public class TabViewModel
	{
		public int index;
		public DataCategory category;
		public string tooltip => category.categoryName;
		public SVGImporter.SVGAsset icon => category.svgIcon ?? category.TopLevelCategory()?.svgIcon;
		public bool isSelected;
	}
	public class CategoryViewModel
	{
		public DataCategory category;
		public bool isSelected;
	}
	/// <summary>
	/// Wraps one selectable object and the tab it was loaded for. Tooltip and icon are computed on
	/// every read through the supplied delegates, and enabled is true whenever no enabled delegate
	/// was given.
	/// </summary>
	public class ObjectViewModel
	{
		private Func<object, string> _tooltipGetter;
		private Func<object, int, bool> _enabledGetter;
		private Func<object, SVGImporter.SVGAsset> _iconGetter;
		public object obj { get; set; }
		public int tab { get; set; }
		public SVGImporter.SVGAsset svgIcon => _iconGetter(obj);
		public string tooltip => _tooltipGetter(obj);
		public bool enabled => _enabledGetter?.Invoke(obj, tab) ?? true;
		public ObjectViewModel(object obj, int tab, Func<object, string> tooltipGetter = null, Func<object, int, bool> enabledGetter = null, Func<object, SVGImporter.SVGAsset> iconGetter = null)
		{
			this.obj = obj;
			this.tab = tab;
			_tooltipGetter = tooltipGetter;
			_enabledGetter = enabledGetter;
			_iconGetter = iconGetter;
		}
	}
	public List<TabViewModel> tabs;
	/// <summary>
	/// A value of -1 means no tab, and UpdateCurrentCategories then yields an empty category list
	/// instead of calling the loader.
	/// </summary>
	public int selectedTab { get; set; } = -1;
	public List<CategoryViewModel> currentCategories;
	public CategoryViewModel selectedCategory;
	public List<ObjectViewModel> currentProducts;
	public bool closeOnSelect = true;
	private Action<object, int> _onSelected;
	private RectTransform _anchor;
	private Func<DataCategory, int, List<object>> loadObjects;
	private Func<int, List<DataCategory>> loadCategories;
	private Func<object, string> _tooltipGetter;
	private Func<object, int, bool> _enabledGetter;
	private Func<object, SVGImporter.SVGAsset> _iconGetter;
	public void Open(Action<object, int> onSelected, RectTransform anchor, List<DataCategory> tabs, Func<DataCategory, int, List<object>> loadObjects, Func<int, List<DataCategory>> loadCategories, Func<object, string> tooltipGetter = null, Func<object, int, bool> enabledGetter = null, Func<object, SVGImporter.SVGAsset> iconGetter = null)
	{
		_onSelected = onSelected;
		_tooltipGetter = tooltipGetter;
		_enabledGetter = enabledGetter;
		_iconGetter = iconGetter;
		this.loadCategories = loadCategories;
		this.loadObjects = loadObjects;
		this.tabs = new List<TabViewModel>();
		// Each tab's index equals its position in the passed list, so tabs[i].index == i matches
		// the int later handed to the loaders and to onSelected.
		for (int i = 0; i < tabs.Count; i++)
		{
			this.tabs.Add(new TabViewModel
			{
				index = i,
				category = tabs[i]
			});
		}
		// Selection runs before the object is activated and anchored, so the lists are already
		// filled when the popup first shows.
		SelectTab(0);
		base.gameObject.SetActive(true);
		Anchor(anchor);
	}
	public void Close()
	{
		CloseInternal();
	}
	public void SelectTab(int index)
	{
		selectedTab = index;
		int i = 0;
		while (i < tabs.Count)
		{
			tabs[i].isSelected = index == i;
			i++;
		}
		// Cleared before reloading so a category from the previous tab never survives. If the new
		// tab has no categories, UpdateCurrentObjects sees null and empties the object list.
		selectedCategory = null;
		UpdateCurrentCategories();
		// LoadCategories sorts by uiOrder, so this picks the category with the lowest uiOrder.
		CategoryViewModel categoryViewModel = currentCategories.FirstOrDefault();
		if (categoryViewModel != null)
		{
			SelectCategory(categoryViewModel);
		}
		else
		{
			UpdateCurrentObjects();
		}
	}
	public void SelectCategory(CategoryViewModel categoryToSelect)
	{
		// Matching is by reference. A model that is not in currentCategories, or null, leaves
		// every category unselected and selectedCategory null, which empties the objects.
		selectedCategory = null;
		foreach (CategoryViewModel currentCategory in currentCategories)
		{
			bool selected = currentCategory == categoryToSelect;
			currentCategory.isSelected = selected;
			if (selected)
			{
				selectedCategory = currentCategory;
			}
		}
		UpdateCurrentObjects();
	}
	public void SelectObject(object product)
	{
		// The tab index is passed along so the caller can tell which tab the object came from.
		_onSelected(product, selectedTab);
		if (closeOnSelect)
		{
			CloseInternal();
		}
	}
	private void Anchor(RectTransform target)
	{
		_anchor = target;
		base.transform.position = target.position;
	}
	private void CloseInternal()
	{
		base.gameObject.SetActive(value: false);
		selectedCategory = null;
	}
	private void UpdateCurrentCategories()
	{
		if (selectedTab < 0)
		{
			currentCategories = new List<CategoryViewModel>();
		}
		else
		{
			LoadCategories();
		}
	}
	private void UpdateCurrentObjects()
	{
		if (selectedCategory == null)
		{
			currentProducts = new List<ObjectViewModel>();
		}
		else
		{
			LoadObjects();
		}
	}
	protected virtual void LoadObjects()
	{
		currentProducts = loadObjects(selectedCategory.category, selectedTab).Select(CreateObjectViewModel).ToList();
	}
	protected virtual void LoadCategories()
	{
		// A null result from the delegate becomes an empty list. Entries are then ordered by
		// ascending uiOrder, so orders 3, 1, 2 become 1, 2, 3.
		List<CategoryViewModel> categories = loadCategories(selectedTab)?.Select((DataCategory x) => new CategoryViewModel
		{
			category = x
		}).ToList();
		currentCategories = categories ?? new List<CategoryViewModel>();
		currentCategories?.Sort((CategoryViewModel x, CategoryViewModel y) => x.category.uiOrder.CompareTo(y.category.uiOrder));
	}
	private ObjectViewModel CreateObjectViewModel(object obj)
	{
		// Captures the current selectedTab, so each model keeps the tab it was loaded for.
		return new ObjectViewModel(obj, selectedTab, _tooltipGetter, _enabledGetter, _iconGetter);
	}
	private void Awake()
	{
		// Starts hidden; only Open shows it.
		base.gameObject.SetActive(value: false);
	}
	private void Update()
	{
		// Mouse button 1 is the right button. Because && binds tighter than ||, a missing or
		// inactive anchor always closes the popup, while a right-click closes it only when
		// Utils.IsPointerOverUI is false.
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
