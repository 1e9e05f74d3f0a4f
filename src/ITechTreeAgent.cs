/*
 * Actor component tracking tech tree research and unlocks: queries and unlocks for buildings,
 * recipes and generic unlocks, demo-mode lock checks, building costs with per-building price
 * overrides, and a list of everything unlocked. Unlocks come in three forms: Unlock, ForceUnlock
 * or ForceUnlocks for a list, and UnlockSpendingPoints, which returns a bool; onUnlocked carries a
 * TechTreeUnlock. Its attribute marks it as a savegame entity component.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface ITechTreeAgent : IActorComponent
	{
		TechTreeAgentResearchState research { get; }

		event Action<TechTreeUnlock> onUnlocked;

		void Initialize(bool isLoadedFromSavegame);

		/// <summary>
		/// Called when a TechTreeUser registers with this agent.
		/// </summary>
		void OnTechTreeUserRegistered(TechTreeUser user);

		bool IsBuildingUnlocked(Building prefab);

		void UnlockBuilding(Building prefab);

		bool IsRecipeUnlocked(Recipe recipe);

		void UnlockRecipe(Recipe recipe);

		bool LockedByDemoMode(TechTreeUnlock unlock);

		bool LockedByDemoMode(TechTree tree);

		bool IsUnlocked(TechTreeUnlock unlock);

		void ForceUnlock(TechTreeUnlock unlock);

		void ForceUnlocks(List<TechTreeUnlock> unlocks);

		void Unlock(TechTreeUnlock unlock);

		bool UnlockSpendingPoints(TechTreeUnlock unlock);

		double GetBuildingCost(Building building);

		void SetBuildingPriceOverride(Building building, double overrideCost);

		/// <summary>
		/// The optional list defaults to null; a list is returned either way.
		/// </summary>
		List<TechTreeUnlock> GetUnlocked(List<TechTreeUnlock> preAlloc = null);
	}
}
