/*
 * Matches products for world event filters. FilterProduct decides whether a single product is
 * accepted. Overlaps decides whether two filters share any criterion, which
 * DynamicWorldEventsTrigger uses to reject delivery events in the same region.
 */
using UnityEngine;

namespace ProjectAutomata
{
	// Class for filtering transaction effect. Finds contracts with the corresponding product.
	[System.Serializable]
	public class WorldEventProductFilter : WorldEventEffectFilterWithAmount
	{
		public bool fromAll;
		[GameDataObjectProperty(typeof(ProductDefinition))]
		public ProductDefinition[] fromProducts;

		[GameDataObjectProperty(typeof(ProductTag))]
		public ProductTag[] fromTags;

		[GameDataObjectProperty(typeof(DataCategory), "productCategories")]
		public DataCategory[] categoryRestrictions;

		/// <summary>
		/// A null product never matches, and fromAll accepts every other product. Otherwise a
		/// product matches by reference in fromProducts, by any tag in fromTags, or by its category
		/// in categoryRestrictions, checked in that order.
		/// </summary>
		public bool FilterProduct(ProductDefinition definition)
		{
			if (definition == null) return false;
			if (fromAll) return true;

			foreach (var prod in fromProducts)
			{
				if (ReferenceEquals(prod, definition))
				{
					return true;
				}
			}

			if (definition.HasAnyTag(fromTags)) return true;
			if (definition.category.IsInAnyCategory(categoryRestrictions)) return true;
			return false;
		}

		// Checks if there is any constituent ProductDefinition or criteria that is the same between this and another filter.
		public bool Overlaps(WorldEventProductFilter other)
		{
			// fromAll on either filter counts as an overlap. For example, if a product P in this
			// filter carries tag T and other.fromTags contains T, the result is true.
			if (fromAll || other.fromAll) return true;
			foreach (var prod in fromProducts)
			{
				if (other.fromProducts.ArrayContains(prod) ||
					prod.HasAnyTag(other.fromTags) ||
					prod.category.IsInAnyCategory(other.categoryRestrictions))
				{
					return true;
				}
			}
			foreach (var tag in fromTags)
			{
				if (other.fromTags.ArrayContains(tag))
				{
					return true;
				}
			}

			foreach (var category in categoryRestrictions)
			{
				if (other.categoryRestrictions.ArrayContains(category))
				{
					return true;
				}
			}

			return false;
		}
	}
}
