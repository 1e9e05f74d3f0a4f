/*
 * A single region check for a settlement type: it measures a resource in a region either as an
 * absolute count or as a share of the region's tiles.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	public struct SettlementTypeRegionValidationConfig
	{
		public bool ValidateRegion(Region region)
		{
			if (!region)
			{
				throw new ArgumentNullException("region");
			}
			if (!this.resource)
			{
				// A check without a resource throws, as does an unknown validation type.
				throw new InvalidOperationException();
			}
			int count = region.CountResource(this.resource);
			switch (this.validationType)
			{
			case SettlementTypeRegionValidationConfig.ValidationType.RESOURCE_COUNT:
				return count >= this.resourceCount;
			case SettlementTypeRegionValidationConfig.ValidationType.RESOURCE_COVERAGE:
			{
				// Example: 30 resource tiles in a 200-tile region give 0.15, which passes a
				// resourceCoverage of 0.1.
				float coverage = (float)count / (float)region.tiles.count;
				return coverage >= this.resourceCoverage;
			}
			default:
				throw new InvalidOperationException();
			}
		}

		public SettlementTypeRegionValidationConfig.ValidationType validationType;

		[GameDataObjectProperty(typeof(ProductDefinition), null)]
		public ProductDefinition resource;

		public int resourceCount;

		[Range(0f, 1f)]
		public float resourceCoverage;

		public enum ValidationType
		{
			RESOURCE_COUNT,
			RESOURCE_COVERAGE
		}
	}
}
