/*
 * Values a company from its region permits, the build cost of its buildings, and the share of its
 * stock held by competitors.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class CompanyStats : ActorComponent {
        public int ComputeRegionValue(Region region, float assetsValueMultiplier = 1f) {
            float regionValue = ManagerBehaviour<PermitManager>.instance.GetPermitCost(region);
            float buildingValue = 0f;
            foreach (var building in actor.buildings) {
                if (building.region != region) continue;

                // Add the amount that we've paid to build the building.
                buildingValue += (float)building.paidToBuildAmount;
            }
            // Example: a permit cost of 1000 and two buildings paid 400 and 600, with multiplier
            // 0.5, give 1000 + 500 = 1500.
            regionValue += buildingValue * assetsValueMultiplier;
            return Mathf.RoundToInt(regionValue);
        }

        public int ComputeCompanyValue() {
            float companyValue = 0f;
            foreach (var region in ManagerBehaviour<RegionManager>.instance.regions) {
                if (ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region) != actor) continue;
                companyValue += ComputeRegionValue(region, 1f);
            }

            CompanySharesAgent companySharesAgent = actor.Get<CompanySharesAgent>();
            // Each bundle held by competition adds 1/bundleCount; with 10 bundles and 3 held
            // elsewhere, a value of 20000 becomes 26000.
            companyValue *= 1f + (1f / companySharesAgent.bundleCount) * companySharesAgent.CountBundlesOwnedByCompetition();

            return Mathf.RoundToInt(companyValue);
        }
    }
}
