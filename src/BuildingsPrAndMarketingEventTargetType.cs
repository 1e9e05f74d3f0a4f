/*
 * Builds the target as a list of every Building asset in game data whose category falls in any
 * configured category, ignoring settlement and seed, and gives the target no display name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Targets/Buildings")]
	public class BuildingsPrAndMarketingEventTargetType : PrAndMarketingEventTargetType
	{
		[GameDataObjectProperty(typeof(BuildingCategory))]
		public List<BuildingCategory> categories;

		public override object GetTargetObject(SettlementBase settlement, int seed)
		{
			List<Building> buildings = new List<Building>();
			foreach (object obj in GameData.instance.GetAssetsRO(typeof(Building)))
			{
				Building building = (Building)obj;
				// An empty category list accepts every building. Otherwise, a building with no
				// category is always left out.
				if (this.categories.Count == 0 || (building.category != null && building.category.IsInAnyCategory<BuildingCategory>(this.categories)))
				{
					buildings.Add(building);
				}
			}
			return buildings;
		}

		public override string GetTargetObjectName(object targetObject)
		{
			return string.Empty;
		}
	}
}
