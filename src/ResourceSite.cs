/*
 * Tracks one resource deposit: its center tile, its spawn radius, the nodes placed around it and a
 * remaining amount that mining lowers. A site is built from its resource, then given a center and
 * nodes by the spawner. Initialize then binds the region, rolls a starting amount for new sites or
 * relinks saved nodes by tile, and adds a label. MineResource lowers the amount, notifies nodes
 * and listeners at depletion, and reports each change. Before saving, node tiles and the resource
 * name are captured so that loading can rebuild the links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class ResourceSite : IMineable
	{
		[SavegameSerialized]
		public int center;

		[SavegameSerialized]
		private int _resourceAmount;

		[SavegameSerialized]
		private int _initialAmount;

		[SavegameSerialized]
		public RangedInt radius;

		public ResourceNode resource;

		/// <summary>
		/// The node list is not saved directly; it is rebuilt from _nodeTiles in Initialize.
		/// </summary>
		private List<ResourceNode> _nodes = new List<ResourceNode>();

		[SavegameSerialized]
		private List<int> _nodeTiles = new List<int>();

		[SavegameSerialized]
		private string _resourceName;

		public Region region { get; private set; }

		public ProductDefinition product => resource.resourceProduct;

		public List<ResourceNode> nodes => _nodes;

		public event Action<ResourceSite> onResourceSiteDepleted;

		public ResourceSite()
		{
		}

		/// <summary>
		/// A center of -1 marks the site as not yet placed. Initialize skips the label while the
		/// center stays -1.
		/// </summary>
		public ResourceSite(ResourceNode resource)
		{
			this.resource = resource;
			radius = resource.generation.spawnRadius;
			center = -1;
		}

		public void SetAmount(int amount)
		{
			// Both values are set, and the initial amount becomes the upper clamp in MineResource.
			_resourceAmount = (_initialAmount = amount);
		}

		public void SetRandomAmount()
		{
			int resourceDifficultyIndex = ManagerBehaviour<GameParametersManager>.instance.difficulty.resourceDifficultyIndex;
			int initialAmount = resource.generation.GetInitialAmount(resourceDifficultyIndex);
			SetAmount(initialAmount);
		}

		public void Initialize(Region region, bool isFromSavegame)
		{
			this.region = region;
			// Loaded sites keep their saved amount. Only new sites with a resource get a random
			// one.
			if (!isFromSavegame && resource != null)
			{
				SetRandomAmount();
			}
			if (isFromSavegame)
			{
				foreach (int nodeTile in _nodeTiles)
				{
					// Relinking needs the saved node tiles to already hold their nodes in the
					// world grid.
					ResourceNode resourceNode = World.instance.resourceNodes.resourceNodes[nodeTile];
					resourceNode.resourceSite = this;
					_nodes.Add(resourceNode);
				}
			}
			// The label is parented to the first node but placed at the center tile.
			if (_nodes.Count > 0 && center > -1)
			{
				GameObject gameObject = new GameObject("ResourceSite Label");
				gameObject.transform.SetParent(_nodes[0].transform);
				gameObject.AddComponent<ResourceSiteLabel>().Initialize(this);
				gameObject.transform.position = World.Pos(center);
			}
		}

		public void AddNode(ResourceNode resourceNode)
		{
			_nodes.Add(resourceNode);
			resourceNode.resourceSite = this;
		}

		public void RemoveNode(ResourceNode resourceNode)
		{
			if (_nodes.Remove(resourceNode))
			{
				resourceNode.resourceSite = null;
			}
		}

		public int resourceAmount => _resourceAmount;

		public event ResourceAmountChangedEventHandler resourceAmountChanged;

		/// <summary>
		/// With infiniteResources on, the call returns true with no change and no events. Otherwise
		/// the amount is clamped to between 0 and the initial amount. For example, 10 minus 3
		/// leaves 7 and returns true. Taking 8 from 5 leaves 0, fires depletion, and returns false
		/// unless the resource can be harvested while depleted. The return value compares the
		/// remaining amount, not the previous one, with the requested amount.
		/// </summary>
		public bool MineResource(int amount)
		{
			if (ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteResources)
			{
				return true;
			}
			int previousAmount = _resourceAmount;
			_resourceAmount = Mathf.Clamp(_resourceAmount - amount, 0, _initialAmount);
			// Depletion fires only on the call that brings the amount down to 0, not on calls
			// made after it is already empty.
			if (_resourceAmount == 0 && previousAmount != 0)
			{
				// Iterating over a copy lets OnDepleted change _nodes without breaking the loop.
				foreach (ResourceNode node in _nodes.ToArray())
				{
					node.OnDepleted();
				}
				if (!resource.canBeHarvestedIfDepleted)
				{
					_nodes.Clear();
				}
				this.onResourceSiteDepleted?.Invoke(this);
			}
			this.resourceAmountChanged?.Invoke(this, resourceAmount);
			if (!resource.canBeHarvestedIfDepleted)
			{
				return _resourceAmount >= amount;
			}
			return true;
		}

		/// <summary>
		/// This must run before the fields are written, so that _nodeTiles and _resourceName match
		/// the current nodes and resource.
		/// </summary>
		public void OnSavegameSerialize()
		{
			_nodeTiles = _nodes.Select((n) => Tile.GetIndex(n.transform.position)).ToList();
			_resourceName = resource.name;
		}

		public void OnSavegameDeserialize()
		{
			resource = GameData.instance.GetAsset<ResourceNode>(_resourceName);
		}
	}
}
