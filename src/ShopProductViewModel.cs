/*
 * Gives one product's demand and storage figures for a shop, split between the local player and
 * everyone else, with slider values and a tooltip.
 */
using System.Linq;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
	public class ShopProductViewModel : ProductPriceViewModel
	{
		public Shop shop { get; set; }

		public int demand => shop.GetDemand(product,Player.localPlayer);
		public int consumeInterval => shop.settlement.config.growth.consumeProductsInterval;
		
		public int storedCount => shop.storage.Count(product);
		
		public int storedByPlayer => shop.GetDeliveredByActorCount(product, Player.localPlayer);
		/// <summary>
		/// Whatever is stored and not delivered by the local player counts as the AI's share.
		/// </summary>
		public int storedByAi => storedCount - storedByPlayer;
		
		public int storageCapacity => (shop.storage as ProductSpecificProductStorage).slots;

		public int spaceLeft => storageCapacity - storedCount;

		/// <summary>
		/// Both values are clamped to 0..1. With a capacity of 20, 10 stored and 4 from the player,
		/// the player value is 0.2 and the AI value is 0.5, because the AI value uses the full
		/// stored count.
		/// </summary>
		public float storedByPlayerSliderValue => Mathf.Clamp01((float)storedByPlayer / (float)storageCapacity);
		public float storedByAiSliderValue => Mathf.Clamp01((float)storedCount / (float)storageCapacity);
		
		
		private Recipe GetProductRecipe(ProductDefinition product)
		{
			return RecipeDatabase.instance.GetRecipes(product).FirstOrDefault();
		}

		public string storageTooltip
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// Builds four lines: demand, player stock, AI stock and free capacity, each count
				// wrapped in a color tag.
				sb.AppendFormat("<color=#C87C0D>{0} UNITS</color> DEMANDED", demand).AppendLine();
				sb.AppendFormat("<color=#C87C0D>{0} UNITS</color> STORED BY THE PLAYER", storedByPlayer).AppendLine();
				sb.AppendFormat("<color=#C87C0D>{0} UNITS</color> STORED BY THE AI", storedByAi).AppendLine();
				sb.AppendFormat("<color=#C87C0D>{0} UNITS</color> AVAILABLE CAPACITY", spaceLeft);
                
				return sb.ToString();
			}
		}
	}
}
