/*
 * Precomputes, for each effect filter, the list of products, buildings or recipes that effects
 * using that filter may target. Initialize walks the effects of every static event at the given
 * difficulty and the positive and negative extra effects of every dynamic event. Each effect's
 * candidates are gathered with a shared duplicate set that is cleared afterwards. When a filter is
 * already cached, the new candidates are appended to its list. Network, fine and other effect
 * types add no entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;


namespace ProjectAutomata
{
	public class WorldEventFilterCache
	{
		#region Constants
		
		private const int FILTER_CACHE_CAPACITY = 1024;

		#endregion

		#region Fields

		private readonly Dictionary<WorldEventEffectFilter, List<object>> _filterCache =
			new Dictionary<WorldEventEffectFilter, List<object>>(FILTER_CACHE_CAPACITY);

		#endregion

		#region API

		/// <summary>
		/// Throws KeyNotFoundException for a filter that Initialize never saw.
		/// </summary>
		public List<object> this[WorldEventEffectFilter filter] => _filterCache[filter];

		public void Initialize(
			IEnumerable<StaticWorldEventData> staticData,
			IEnumerable<DynamicWorldEventData> dynamicData,
			int difficulty)
		{
			// Shared across all effects but cleared after each one, so it only prevents repeats
			// within a single effect's list.
			var duplicateCheck = new HashSet<object>();

			foreach (var d in staticData)
			{
				var difficultyData = d.GetDifficulty(difficulty);

				foreach (var effect in difficultyData.effects)
				{
					PopulateFilter(effect, duplicateCheck);
				}
			}

			foreach (var d in dynamicData)
			{
				foreach (var effect in d.GetAddionalEffects(DynamicWorldEventData.DynamicEffectType.POSITIVE))
				{
					PopulateFilter(effect, duplicateCheck);
				}

				foreach (var effect in d.GetAddionalEffects(DynamicWorldEventData.DynamicEffectType.NEGATIVE))
				{
					PopulateFilter(effect, duplicateCheck);
				}
			}
		}

		private void PopulateFilter(WorldEventEffectData effect, HashSet<object> duplicateCheck)
		{
			var filteredObjects = new List<object>();
			WorldEventEffectFilter filter = null;

			switch (effect.type)
			{
				//Fill product filter 
				case WorldEventEffectType.ProductPrice:
				case WorldEventEffectType.Demand:
					FilterProduct(effect, filteredObjects, duplicateCheck);
					filter = effect.productFilter;
					break;

				case WorldEventEffectType.BuildingEfficiency:
				case WorldEventEffectType.Upkeep:
				case WorldEventEffectType.BuildingCost:
					FilterBuilding(effect.buildingFilter, filteredObjects, duplicateCheck);
					filter = effect.buildingFilter;
					break;

				case WorldEventEffectType.RecipeProduction:
					FilterRecipe(effect, filteredObjects);
					filter = effect.recipeFilter;
					break;
			}

			// Appending keeps the candidates of earlier effects that use the same filter.
			if (filter != null)
			{
				//Check for dynamic events since they may incude other events
				if (_filterCache.ContainsKey(filter) && _filterCache[filter] != null)
				{
					_filterCache[filter].AddRange(filteredObjects);
				}
				else
				{
					_filterCache[filter] = filteredObjects;
				}
			}

			// Reset so the next effect starts with no seen items.
			duplicateCheck.Clear();
		}

		/// <summary>
		/// Adds items in three steps: the explicit fromProducts (unless fromAll is set); then every
		/// product matching fromAll or a tag that also passes the category restriction; then every
		/// product a recipe of the effect's filtered buildings can yield. The duplicate set keeps
		/// each product once across all three steps. The explicit products skip the category check.
		/// </summary>
		private void FilterProduct(
			WorldEventEffectData effect,
			List<object> cache,
			HashSet<object> duplicateCheck)
		{
			if (!effect.productFilter.fromAll)
			{
				//First put the catalysts
				foreach (var product in effect.productFilter.fromProducts)
				{
					cache.Add(product);
					duplicateCheck.Add(product);
				}
			}

			foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
			{
				if (duplicateCheck.Contains(product))
				{
					continue;
				}

				// E.g. a product carrying one of fromTags but whose category is missing from a
				// non-empty categoryRestrictions is skipped.
				var shouldAdd = effect.productFilter.fromAll || product.HasAnyTag(effect.productFilter.fromTags);
				shouldAdd &= FilterProductByCategory(effect.productFilter, product);
				
				if (shouldAdd) {
					cache.Add(product);
					duplicateCheck.Add(product);
				}
			}

			//We may cache products that buildings of the given types could produce
			var filteredBuildingCache = ListPool<object>.Get();

			// Product effects also use their building filter, so products of matching buildings
			// become candidates.
			FilterBuilding(effect.buildingFilter, filteredBuildingCache, duplicateCheck);

			foreach (var obj in filteredBuildingCache)
			{
				var b = (Building)obj;

				// Buildings without a recipe user produce nothing and are skipped.
				if (b.recipeUser == null)
				{
					continue;
				}

				foreach (var recipe in b.recipeUser.availableRecipes)
				{
					foreach (var product in recipe.result)
					{
						//No repeats !! 
						if (duplicateCheck.Contains(product.definition))
						{
							continue;
						}

						cache.Add(product.definition);
						duplicateCheck.Add(product.definition);
					}
				}
			}

			ListPool<object>.Return(filteredBuildingCache);
		}

		/// <summary>
		/// An empty restriction list allows every category; otherwise the product's category must
		/// equal one listed.
		/// </summary>
		private bool FilterProductByCategory(WorldEventProductFilter filter, ProductDefinition product)
		{
			if (filter.categoryRestrictions.Length == 0)
			{
				return true;
			}
			
			foreach (var cat in filter.categoryRestrictions)
			{
				if (product.category == cat)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Recipes get no tag or duplicate filtering: the list is either every recipe asset or
		/// exactly the listed recipes.
		/// </summary>
		private void FilterRecipe(
			WorldEventEffectData effect,
			List<object> cache)
		{
			if (effect.recipeFilter.fromAll)
			{
				cache.AddRange(GameData.instance.GetAssetsRO(typeof(Recipe)).Cast<Recipe>());
			}
			else
			{
				cache.AddRange(effect.recipeFilter.fromRecipes);
			}
		}

		/// <summary>
		/// Adds the explicit buildings first, then each building asset matching fromAll or a tag,
		/// then removes exceptBuildings. Tag-matched buildings are not put into the duplicate set.
		/// </summary>
		private void FilterBuilding(
			WorldEventBuildingFilter filter,
			List<object> cache,
			HashSet<object> duplicateCheck)
		{
			if (!filter.fromAll)
			{
				//First put the catalysts
				foreach (var building in filter.fromBuildings)
				{
					cache.Add(building);
					duplicateCheck.Add(building);
				}
			}

			foreach (var building in GameData.instance.GetAssets<Building>())
			{
				if (duplicateCheck.Contains(building))
				{
					continue;
				}

				var shouldAdd = (filter.fromAll || building.HasAnyTag(filter.fromTags));
				if (shouldAdd)
				{
					cache.Add(building);
				}
			}

			//Remove those buildings from cache 
			if (filter.exceptBuildings != null)
			{
				// List.Remove drops only the first occurrence of each excepted building.
				foreach (var build in filter.exceptBuildings)
				{
					cache.Remove(build);
				}
			}
		}

		/// <summary>
		/// After this, every lookup throws until Initialize runs again.
		/// </summary>
		public void Clear()
		{
			_filterCache.Clear();
		}

		/// <summary>
		/// The three type checks match the groups in PopulateFilter's switch: product types, the
		/// recipe type and building types.
		/// </summary>
		public static bool NeedsProducts(WorldEventEffectType type)
		{
			return type == WorldEventEffectType.Demand
			       || type == WorldEventEffectType.ProductPrice;
		}

		public static bool NeedsRecipes(WorldEventEffectType type)
		{
			return type == WorldEventEffectType.RecipeProduction;
		}

		public static bool NeedsBuildings(WorldEventEffectType type)
		{
			return type == WorldEventEffectType.BuildingCost
			       || type == WorldEventEffectType.BuildingEfficiency
			       || type == WorldEventEffectType.Upkeep;
		}

		#endregion
	}
}
