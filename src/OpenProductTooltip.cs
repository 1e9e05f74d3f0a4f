/*
 * Shows the shared product tooltip while the pointer is over this UI element. On a left-click it
 * can open the recipe book on the product and run a data binding. The tooltip is opened and closed
 * through the TooltipManager instance.
 */
using UI.DataBindings;
using UnityEngine;
using UnityEngine.EventSystems;
namespace ProjectAutomata;
public class OpenProductTooltip : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler
{
	public ProductDefinition product;
	public Recipe recipe;
	public Shop shop;
	public Vector2 positionOffset;
	public DataBindingInvoker invokeOnClick;
	public bool openRecipeBookOnClick = true;
	public bool includeGlobalMarketInfo;
	private bool _tooltipVisible;
	public void OnPointerEnter(PointerEventData eventData)
	{
		// With no product assigned, hovering shows nothing.
		if (!product)
		{
			return;
		}
		ManagerBehaviour<TooltipManager>.instance.OpenProductTooltip((RectTransform)base.transform, positionOffset, product, includeGlobalMarketInfo, recipe, shop);
		// OnDisable closes the tooltip only after this has been set at least once.
		_tooltipVisible = true;
	}
	public void OnPointerExit(PointerEventData eventData)
	{
		ManagerBehaviour<TooltipManager>.instance.CloseProductTooltip();
	}
	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}
		if (openRecipeBookOnClick && (bool)product)
		{
			RecipeBookUI.instance.SelectProduct(product);
			ManagerBehaviour<TooltipManager>.instance.CloseProductTooltip();
		}
		// Runs on every left-click, whether or not the recipe book was opened.
		invokeOnClick?.Invoke();
	}
	public void OnPointerDown(PointerEventData eventData)
	{
	}
	private void OnDisable()
	{
		// Skipped when the manager instance is missing or this element has never opened a tooltip.
		if ((bool)ManagerBehaviour<TooltipManager>.instance && _tooltipVisible)
		{
			ManagerBehaviour<TooltipManager>.instance.CloseProductTooltip();
		}
	}
}
