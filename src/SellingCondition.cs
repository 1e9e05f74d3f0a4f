/*
 * Triggers help on product-sold game actions for the configured product. It can be limited to the
 * local player, a markup below a threshold and a shop building prefab, and it passes targetTown,
 * product and, when priced, markup.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {

	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Selling Product")]
	public class SellingCondition : HelpCondition<GameActionPerformedEvent> {
		[GameDataObjectProperty( typeof( ProductDefinition ) )]
		public ProductDefinition productDefinition;

		[GameDataObjectProperty( typeof( Building ) )]
		public Building building;

		public bool onlySoldByHuman;

		public float priceBelow = -1f;

		protected override bool Handle( GameActionPerformedEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			ProductSoldGameAction soldAction = e.action as ProductSoldGameAction;
			if ( soldAction == null ) return false;

			if ( onlySoldByHuman && soldAction.actor != Player.localPlayer ) return false;
			// A missing productDefinition makes every sale fail, unlike the other optional
			// filters.
			if ( !productDefinition || soldAction.product != productDefinition ) return false;

			arguments.Add("targetTown", soldAction.shop.settlement.settlementName);

			// A negative priceBelow, the default -1, turns the markup check off.
			if( priceBelow >= 0f ) {
				float marketMod = GlobalMarket.instance.GetPricingInfo( productDefinition ).modifier;
				float shopMod = soldAction.shop.GetShopModifier( productDefinition );
				float priceMod = soldAction.actor.modifiers.GetProductPriceModifier( productDefinition );

				// Example: market modifier 0.1, shop modifier -0.2 and price modifier 1.5 give (1
				// + 0.1 - 0.2) × 1.5 = 1.35. That matches only when priceBelow is above 1.35, and
				// the P format shows it as about 135%.
				float markup = ( 1f + marketMod + shopMod ) * priceMod;

				if( markup >= priceBelow ) return false;

				arguments.Add( "markup", markup.ToString("P") );
			}

			if( building && soldAction.shop.building.prefab != building ) return false;

			arguments.Add( "product", soldAction.product.productName );
			return true;
		}
	}
}
