/*
 * Settlement population growth: tiers by population and their thresholds, growth attempts from a
 * map of consumed product amounts, status queries for growing, waiting for a sponsor and
 * prospering, the number of residential buildings needed, and direct population changes.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface ISettlementGrowth
	{
		bool populationLimitReached { get; }

		SettlementTier GetTierForCurrentPopulation();

		int GetTierThreshold(SettlementTier tier);

		bool TryGrow(Dictionary<ProductDefinition, int> consumedProducts);

		/// <summary>
		/// CanGrow takes only a count of consumed products, while TryGrow takes the full
		/// product-to-amount map.
		/// </summary>
		bool CanGrow(int consumedProductsCount);

		bool IsGrowing();

		bool IsWaitingForSponsor();

		bool IsProspering();

		int GetNeededResidentialBuildings();

		void ChangePopulation(int amount);
	}
}
