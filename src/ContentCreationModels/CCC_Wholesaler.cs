/*
 * Supplies loaded values for a Wholesaler and a WholesalerTradeFinder: the first receives
 * saleMarkup, which starts at 1.25, and the second receives magicIngredientChance, each copied
 * directly in _LoadData.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType=typeof(ProjectAutomata.Wholesaler))]
    public class CCCWholesalerModel: ContentCreationComponentModel<Wholesaler>
    {
    	private CCProductSubModel[] initialProducts;
		public float saleMarkup = 1.25f;
        protected override void _LoadData(Wholesaler component)
        {
			component.saleMarkup = saleMarkup;
        }     
    }

    [ContentCreationComponentModel(componentType=typeof(ProjectAutomata.WholesalerTradeFinder))]
    public class CCCWholesalerTradeFinderModel: ContentCreationComponentModel<WholesalerTradeFinder>
    {
    	/// <summary>
    	/// Copied unchanged; no range is enforced here.
    	/// </summary>
    	public float magicIngredientChance;

        protected override void _LoadData(WholesalerTradeFinder component)
        {
			component.magicIngredientChance = magicIngredientChance;
        }     
    }
}
