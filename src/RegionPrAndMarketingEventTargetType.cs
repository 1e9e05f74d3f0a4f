/*
 * Target type whose object is the settlement's own region, named by the region's name. The seed is
 * not used.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Targets/Region")]
	public class RegionPrAndMarketingEventTargetType : PrAndMarketingEventTargetType
	{
		public override object GetTargetObject(SettlementBase settlement, int seed)
		{
			return settlement.region;
		}

		public override string GetTargetObjectName(object targetObject)
		{
			// Gives empty text when the object is not a Region.
			return (targetObject as Region)?.regionName ?? string.Empty;
		}
	}
}
