/*
 * Bundles a settlement prefab with its needs, growth, urban area, shop, road, loan and advancement
 * settings into one asset, listed in game data as settlement configs.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "New Settlement Config", menuName = "Rise of Industry/Settlements/Settlement Config")]
	[SavegameGameDataObject(gameDataType = "settlementConfigs")]
	public class SettlementConfig : ScriptableObject
	{
		/// <summary>
		/// Settlement entity you use in order to define whether it will have consumable needs, services or use the
		/// advancement mechanic.
		/// </summary>

		[FormerlySerializedAs("_settlementPrefab")]
		[GameDataObjectProperty(typeof(Settlement))]
		public Settlement settlementPrefab;

		/// <summary>
		/// The FormerlySerializedAs attributes let data saved under the old field names load into
		/// these fields.
		/// </summary>
		[FormerlySerializedAs("associatedTypes")]
		[GameDataObjectProperty(typeof(SettlementType))]
		public SettlementType[] appliesTo;

		[FormerlySerializedAs("_needs")]
		public SettlementNeed[] needs;

		[FormerlySerializedAs("_growth")]
		public SettlementGrowthConfig growth;

		[FormerlySerializedAs("_urbanArea")]
		public SettlementUrbanAreaConfig urbanArea;

		[FormerlySerializedAs("_shops")]
		public SettlementShopsConfig shops;

		[FormerlySerializedAs("_roads")]
		public SettlementRoadPlacementConfig roads;

		[FormerlySerializedAs("_loans")]
		public SettlementLoanConfig loans;

		public SettlementAdvancementConfig advancement;

		/// <summary>
		/// Reports whether this config applies to the given type by checking whether appliesTo
		/// contains it.
		/// </summary>
		public bool CanSpawnType(SettlementType type)
		{
			return appliesTo.ArrayContains(type);
		}
	}
}
