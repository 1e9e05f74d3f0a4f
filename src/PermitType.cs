/*
 * Defines a permit type asset with costs, allowed actions and an optional parent type, forming a
 * tree. OnGameDataLoaded must run before topLevelParent or children are used, since both are
 * filled only there.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Permit Type")]
	[SavegameGameDataObject(gameDataType = "permitTypes")]
	public class PermitType : ScriptableObject, IGameDataLoadedListener
	{
		public string displayName;
		[TextArea]
		public string description;
		[GameDataObjectProperty(typeof(PermitType))]
		public PermitType parent;
		public AuctionDefinition auctionDefinition;
		public int costPerTile = 10;
		public float costModifier = 1f;
		
		public bool canBuildNetworks = true;
		public bool canDemolishNetworks = true;
		public bool canTerraform = true;

		public PermitType topLevelParent { get; private set; }

		public bool isTopLevelPermit => !parent;

		private List<PermitType> _children = new List<PermitType>();
		public List<PermitType> children => _children;

		public bool IsSubtypeOf(PermitType permitType)
		{
			PermitType currentParent = this;
			while (currentParent)
			{
				if (currentParent == permitType)
					return true;

				currentParent = currentParent.parent;
			}

			return false;
		}

		public void OnGameDataLoaded()
		{
			List<PermitType> permitTypes = GameData.instance.GetAssets<PermitType>();
			children.Clear();
			foreach (PermitType permitType in permitTypes)
			{
				// IsSubtypeOf walks the whole parent chain, so children holds all descendants, not
				// just direct ones.
				if (permitType != this && permitType.IsSubtypeOf(this))
					children.Add(permitType);
			}

			// Follows parent links to the root, so a type without a parent is its own
			// topLevelParent, which GetPermitCost uses for the per-tile rate.
			topLevelParent = this;
			while (topLevelParent.parent)
			{
				topLevelParent = topLevelParent.parent;
			}
			
			ListPool<PermitType>.Return(permitTypes);
		}
	}
}
