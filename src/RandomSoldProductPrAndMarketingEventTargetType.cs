/*
 * Target type that picks one product sold by shops, either in the given settlement or in all
 * settlements. It can optionally keep only products with a recipe unlocked for the local player or
 * any AI player, and uses the seed to choose among the products found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Targets/Random Sold Product")]
	public class RandomSoldProductPrAndMarketingEventTargetType : PrAndMarketingEventTargetType
	{
		public bool onlySettlementShops = true;
		public bool onlyResearchedProducts = true;

		public override object GetTargetObject(SettlementBase settlement, int seed)
		{
			List<ProductDefinition> list = ListPool<ProductDefinition>.Get();
			IEnumerable<Shop> enumerable;
			if (this.onlySettlementShops)
			{
				enumerable = settlement.buildings.shops;
			}
			else
			{
				// Flattens the shops of every settlement into one sequence.
				enumerable = from s in ManagerBehaviour<SettlementManager>.instance.settlements
							 from shop in s.buildings.shops
							 select shop;
			}
			foreach (Shop shop in enumerable)
			{
				// A product sold by several shops is listed once per shop, which makes it
				// proportionally more likely to be picked.
				foreach (ProductDefinition productDefinition in shop.sold)
				{
					if (this.onlyResearchedProducts)
					{
						if (!this.IsProductResearched(productDefinition))
						{
							continue;
						}
					}
					list.Add(productDefinition);
				}
			}
			// Seed is non-negative, so the modulo gives a valid index; an empty list gives null. The
			// same seed gives the same product only while the shop list and order are unchanged.
			if (list.Count == 0)
			{
				ListPool<ProductDefinition>.Return(list);
				return null;
			}
			// Example: seed 17 with 5 products picks index 2.
			ProductDefinition pickedProduct = list[seed % list.Count];
			ListPool<ProductDefinition>.Return(list);
			return pickedProduct;
		}

		/// <summary>
		/// A product counts as researched if the local player's tech tree unlocks any recipe for
		/// it. Failing that, any AI player's tree will do. The check is repeated for every listed
		/// entry, with no caching.
		/// </summary>
		private bool IsProductResearched(ProductDefinition product)
		{
			if (this.IsProductResearched(product, Player.localPlayer.techTree))
			{
				return true;
			}
			using (List<AiPlayer>.Enumerator enumerator = ManagerBehaviour<AiPlayerManager>.instance.aiPlayers.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					AiPlayer aiPlayer = enumerator.Current;
					if (this.IsProductResearched(product, aiPlayer.techTree))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A product with no recipes is never counted as researched.
		/// </summary>
		private bool IsProductResearched(ProductDefinition product, ITechTreeAgent techTree)
		{
			using (List<Recipe>.Enumerator enumerator = RecipeDatabase.instance.GetRecipes(product).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Recipe recipe = enumerator.Current;
					if (techTree.IsRecipeUnlocked(recipe))
					{
						return true;
					}
				}
			}
			return false;
		}

		public override string GetTargetObjectName(object targetObject)
		{
			// Empty text when no product was found.
			return (targetObject as ProductDefinition)?.productName ?? string.Empty;
		}
	}
}
