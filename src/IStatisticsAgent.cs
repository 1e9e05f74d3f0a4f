/*
 * Statistics for one actor: cashflow, main tech tree, top produced and sold products, owned region
 * permits, and the number of buildings that carry a tag.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IStatisticsAgent
	{
		ActorCashflow cashflow { get; }

		TechTree mainTechTree { get; }

		List<Product> topProduction { get; }

		List<Product> topSales { get; }

		List<Region> ownedPermits { get; }

		int CountBuildingsWithTag(BuildingTag tag);
	}
}
