/*
 * Builds pooled static world events from event data and hands them to callers. CreateStaticEvent
 * picks a duration and a region, then turns each effect definition of the current difficulty, plus
 * any extra effects in the creation parameters, into a pooled effect. Each effect's targets
 * (products, buildings, recipes, network or region) are drawn from the shared filter cache.
 * InitializeFilterCache has to run before any event is created, because effect population looks up
 * that cache by filter and a missing key throws. The event and effect pools are static and shared;
 * RecycleEvent returns an event and its effects to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using UnityEngine;

namespace ProjectAutomata
{
	public static class WorldEventCreator
	{
		#region Constants

		/// <summary>
		/// Used as the event pool's size, and passed to the Get calls on both the event pool and
		/// the effect pool.
		/// </summary>
		private const int EVENT_POOL_CAPACITY = 16;
		private const int EFFECT_POOL_CAPACITY = 64;

		#endregion

		#region Fields

		/// <summary>
		/// Maps each filter to its candidate lists; filled by InitializeFilterCache and read by the
		/// generic PopulateEffect.
		/// </summary>
		private static readonly WorldEventFilterCache _filterCache = new WorldEventFilterCache();

		/// <summary>
		/// Each pool is given the item's own Recycle method as its reset callback.
		/// </summary>
		private static readonly Pool<StaticWorldEvent> _eventPool = new Pool<StaticWorldEvent>(
			EVENT_POOL_CAPACITY,
			e => e.Recycle());

		private static readonly Pool<WorldEventEffect> _effectPool =
			new Pool<WorldEventEffect>(EFFECT_POOL_CAPACITY, effect => effect.Recycle());

		#endregion

		#region API

		public static void InitializeFilterCache(
			IEnumerable<StaticWorldEventData> staticData,
			IEnumerable<DynamicWorldEventData> dynamicData,
			int difficulty)
		{
			_filterCache.Initialize(staticData, dynamicData, difficulty);
		}

		/// <summary>
		/// Returns null when catalysts are missing (unless forced) or when no effect found a
		/// target; otherwise the event belongs to the caller until it goes back through
		/// RecycleEvent. A null parameters is replaced by a pooled default, and both return paths
		/// hand parameters back to the pool, so the caller must not reuse the object it passed.
		/// </summary>
		public static StaticWorldEvent CreateStaticEvent(
			StaticWorldEventData data,
			IActor actor,
			WorldEventCreationParams parameters = null)
		{
			if (parameters == null)
			{
				parameters = WorldEventCreationParams.GetFromPool();
			}

			//Player should have all catalysts previously specified in Json file
			if (!parameters.forceEvent && !WorldEventCatalystsChecker.PlayerHaveAllNeededCatalysts(data))
			{
				WorldEventCreationParams.RecycleInPool(parameters);
				return null;
			}

			// The event difficulty selects which duration range and effect list of the data apply.
			var t = ManagerBehaviour<GameParametersManager>.instance.difficulty.eventDifficulty;
			var difficultyData = data.GetDifficulty(t);

			var e = _eventPool.Get(EVENT_POOL_CAPACITY);
			// Permanent events keep int.MaxValue as their duration.
			var eventDuration = int.MaxValue;

			if (!parameters.permanent)
			{
				// Integer Random.Range excludes its upper bound, hence the +1 so durationMax can
				// be drawn; e.g. min 10, max 20 and durationMult 1.5 turn a drawn 15 into 22 after
				// truncation.
				eventDuration = UnityEngine.Random.Range(difficultyData.durationMin, difficultyData.durationMax + 1);
				eventDuration = (int) (eventDuration * parameters.durationMult);
			}

			var region = parameters.region;
			if (region == null)
			{
				// Unforced events only pick among regions holding a local player building, so this
				// can yield null when the player has no buildings.
				region = GetRandomRegion(!parameters.forceEvent);
			}

			e.Initialize(data, eventDuration, region, actor);

			// A forced event counts as affecting someone even if every effect fails.
			var hasAffectedAnyActor = parameters.forceEvent;

			var effectCount = difficultyData.effects.Count;
			for (var i = 0; i < effectCount; i++)
			{
				WorldEventEffect effect;
				// Override settings are matched to effects by index; effects beyond the array's
				// length get default settings.
				var settings = parameters.settings != null && i < parameters.settings.Length
					? parameters.settings[i]
					: default;

				hasAffectedAnyActor |= CreateEffect(
					difficultyData.effects[i],
					e.region,
					settings,
					parameters.forceEvent,
					parameters.modifierMult,
					out effect);

				if (effect != null)
				{
					e.effects.Add(effect);
				}
			}

			// Extra effects get default settings and an unscaled modifier of 1.
			if (parameters.additionalEffects != null)
			{
				foreach (var dynamicEffect in parameters.additionalEffects)
				{
					WorldEventEffect effect;
					hasAffectedAnyActor |= CreateEffect(
						dynamicEffect,
						e.region,
						default,
						parameters.forceEvent,
						1f,
						out effect);

					if (effect != null)
					{
						e.effects.Add(effect);
					}
				}
			}

			// Parameters go back to the pool here because nothing below reads them.
			WorldEventCreationParams.RecycleInPool(parameters);

			//Recycle event if it doesn't affect anyone
			if (!hasAffectedAnyActor)
			{
				// Undo the whole build: every effect collected so far, then the event itself.
				foreach (var effect in e.effects)
				{
					_effectPool.Recycle(effect);
				}

				_eventPool.Recycle(e);
				return null;
			}

			return e;
		}

		/// <summary>
		/// Returns each effect and then the event to the pools; the caller must not touch the event
		/// afterwards.
		/// </summary>
		public static void RecycleEvent(StaticWorldEvent e)
		{
			foreach (var effect in e.effects)
			{
				_effectPool.Recycle(effect);
			}

			_eventPool.Recycle(e);
		}

		#endregion

		#region Private

		/// <summary>
		/// Takes a pooled effect, sets its data and modifier scale, then fills its targets. Returns
		/// whether the effect has something to act on. A region-scoped effect also needs a non-null
		/// region; without one, the effect is pooled again and the out value is set to null.
		/// </summary>
		private static bool CreateEffect(
			WorldEventEffectData data,
			Region region,
			WorldEventEffectBuildSettings settings,
			bool forceEvent,
			float modifierMult,
			out WorldEventEffect effect)
		{
			effect = _effectPool.Get(EVENT_POOL_CAPACITY);

			effect.data = data;
			effect.modifierMultiplier = modifierMult;

			if (!PopulateEffect(data, effect, settings, forceEvent))
			{
				//There is nothing to apply this effect on 
				return false;
			}

			if (data.whereFilter == WorldEventEffectWhereFilter.Region)
			{
				if (region == null)
				{
					//There is no region to apply this effect on 
					_effectPool.Recycle(effect);
					effect = null;
					return false;
				}

				//Search might return "random" region !! so assign effect here
				effect.region = region;
			}

			return true;
		}

		/// <summary>
		/// Collects candidate regions into a pooled set, so several buildings in one region count
		/// once. Returns one of them uniformly at random, or null when the set is empty. With the
		/// flag set, the candidates are the regions of the local player's buildings; otherwise they
		/// are all regions of the region manager.
		/// </summary>
		public static Region GetRandomRegion(bool onlyWithPlayerBuildings = false)
		{
			Region region = null;
			var availableRegions = HashSetPool<Region>.Get();

			if (onlyWithPlayerBuildings)
			{
				//Actor might not have buildings and control any region 
				foreach (var building in Player.localPlayer.buildings)
				{
					// Stops early once the set holds regionCount entries, since more buildings
					// cannot add a new region.
					availableRegions.Add(building.region);

					//Break if we already got all regions 
					if (availableRegions.Count == ManagerBehaviour<RegionManager>.instance.regionCount)
					{
						break;
					}
				}

			}
			else
			{
				//Faster then LINQ
				foreach (var r in ManagerBehaviour<RegionManager>.instance.regions)
				{
					availableRegions.Add(r);
				}
			}

			if (availableRegions.Count > 0)
			{
				// A set has no indexer, so the drawn index is counted down while enumerating; e.g.
				// id 2 over three regions skips two and takes the third.
				var id = UnityEngine.Random.Range(0, availableRegions.Count);

				foreach (var reg in availableRegions)
				{
					if (id == 0)
					{
						region = reg;
						break;
					}

					id--;
				}
			}

			HashSetPool<Region>.Return(availableRegions);

			return region;
		}

		/// <summary>
		/// Fills the effect's targets according to its type and reports whether it applies.
		/// Override lists in settings are copied as they are and always count as applicable.
		/// Otherwise candidates come from the filter cache, checked against what the local player
		/// builds, produces or runs, unless the event is forced. Network effects need a non-empty
		/// network name, fines need the player able to take a fine loan, and any other type passes.
		/// </summary>
		private static bool PopulateEffect(
			WorldEventEffectData data,
			WorldEventEffect effect,
			WorldEventEffectBuildSettings settings,
			bool forceEvent)
		{
			var type = data.type;

			switch (type)
			{
				case WorldEventEffectType.ProductPrice:
				case WorldEventEffectType.Demand:
				{
					//If event is forced then no need for validation 
					Func<ProductDefinition, bool> productValidator = forceEvent ? null : IsProductProduced;

					if (settings.products != null)
					{
						//override
						effect.products.AddRange(settings.products);
						return true;
					}

					//An effect may be:    "Nuts & berries price decreased by 10% / Nuts & berries consumption decreased by 10"
					//So only filter on products player can produce
					return PopulateEffect(
						data.productFilter,
						effect.products,
						productValidator);
				}
				case WorldEventEffectType.BuildingEfficiency:
				case WorldEventEffectType.Upkeep:
				{
					Func<Building, bool> buildingValidator = forceEvent ? null : IsBuildingBuiltByPlayer;

					if (settings.buildings != null)
					{
						//override
						effect.buildings.AddRange(settings.buildings);
						return true;
					}

					return PopulateEffect(
						data.buildingFilter,
						effect.buildings,
						buildingValidator);
				}
				case WorldEventEffectType.NetworkSpeed:
				case WorldEventEffectType.DispatchCost:
					// The assignment stores the network on the effect before the emptiness test.
					return !String.IsNullOrEmpty(effect.network = data.networkFilter.network);

				case WorldEventEffectType.RecipeProduction:
				{
					Func<Recipe, bool> recipeValidator = forceEvent ? null : CanMakeRecipe;

					if (settings.recipes != null)
					{
						//override
						effect.recipes.AddRange(settings.recipes);
						return true;
					}

					return PopulateEffect(
						data.recipeFilter,
						effect.recipes,
						recipeValidator);
				}
				case WorldEventEffectType.BuildingCost:
				{
					//N/A
					if (settings.buildings != null)
					{
						//override
						effect.buildings.AddRange(settings.buildings);
						return true;
					}

					// No validator is passed, so every cached building counts as valid.
					return PopulateEffect(
						data.buildingFilter,
						effect.buildings);
				}
				case WorldEventEffectType.Fine:
					return Player.localPlayer.loans.CanTakeNewLoan(LoanType.FINE);

				default:
					return true;
			}
		}

		/// <summary>
		/// With amount All, every cached candidate is added whether it passed validation or not.
		/// Otherwise one random candidate is added, taken from the validated list, or from the
		/// whole cache when none passed. The return value depends only on whether at least one
		/// candidate was validated; with no validator, that means the cache was non-empty.
		/// </summary>
		private static bool PopulateEffect<T>(
			WorldEventEffectFilterWithAmount filter,
			ICollection<T> filtered,
			Func<T, bool> validate = null) where T : class
		{
			// Throws KeyNotFoundException for a filter that InitializeFilterCache never cached.
			var unfiltered = _filterCache[filter];
			// Pooled scratch list; it is returned before this method exits.
			var validated = ListPool<object>.Get();

			//Fill the list of items to pick 
			if (validate == null)
			{
				validated.AddRange(unfiltered);
			}
			else
			{
				foreach (T u in unfiltered)
				{
					if (!validate(u))
					{
						continue;
					}

					validated.Add(u);
				}
			}

			if (filter.amount == WorldEventEffectFilterAmount.All)
			{
				//Pick every element
				foreach (T obj in unfiltered)
				{
					filtered.Add(obj);
				}
			}
			else
			{
				// E.g. three cached products of which only one is produced by the player: that one
				// is picked; with none produced, any of the three can be picked.
				var list = validated.Count > 0 ? validated : unfiltered;

				//Pick one 
				filtered.Add((T)list[UnityEngine.Random.Range(0, list.Count)]);
			}

			//If we have found no items to filter the effect on - the effect is deprecated otherwise it's applicable 
			var hasAnyFilteredItem = validated.Count > 0;
			ListPool<object>.Return(validated);
			return hasAnyFilteredItem;
		}

		private static bool IsBuildingBuiltByPlayer(Building building)
		{
			return Player.localPlayer.buildings.Contains(building);
		}

		/// <summary>
		/// A product counts as produced when any of the local player's recipe users is currently
		/// running a recipe whose result contains it.
		/// </summary>
		private static bool IsProductProduced(ProductDefinition product)
		{
			foreach (var user in Player.localPlayer.buildings.recipeUsers)
			{
				if (user.currentRecipe.result.Count(product) > 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only the recipe each building is running now counts, not every recipe it could run.
		/// </summary>
		private static bool CanMakeRecipe(Recipe recipe)
		{
			foreach (var recipeUser in Player.localPlayer.buildings.recipeUsers)
			{
				if (recipeUser.currentRecipe == recipe)
				{
					return true;
				}
			}

			return false;
		}

		#endregion
	}
}
