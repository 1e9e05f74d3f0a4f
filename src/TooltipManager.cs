/*
 * Holds the scene's product tooltip and passes open and close requests to it unchanged, hiding it
 * as soon as the manager wakes.
 */
using UnityEngine;

namespace ProjectAutomata
{
  /// <summary>
  /// The product tooltip has to be assigned, because Awake calls Close on it at once.
  /// </summary>
  public class TooltipManager : ManagerBehaviour<TooltipManager>
  {
    public ProductTooltip productTooltip;

    public void OpenProductTooltip(RectTransform context, Vector2 positionOffset, ProductDefinition product,
        bool includeGlobalMarketInfo, Recipe recipe = null, Shop shop = null)
    {
      productTooltip.Open(context, positionOffset, product, includeGlobalMarketInfo, recipe, shop);
    }

    public void CloseProductTooltip()
    {
      productTooltip.Close();
    }

    private void Awake()
    {
      CloseProductTooltip();
    }
  }   
}
