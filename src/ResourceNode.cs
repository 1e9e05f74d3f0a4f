/*
 * Represents one harvestable resource deposit on a world tile. It tracks the remaining amount, the
 * single harvester that reserves it, and an optional parent ResourceSite. The static Create
 * overloads instantiate a prefab under a per-prefab folder and call Initialize, which registers
 * the node in the world's per-tile array and spatial collection and rolls its starting amount.
 * Remove clears the tile slot and block bits and destroys the object, after which OnDestroy drops
 * it from the spatial collection. While a site is attached, amounts and mining go through the
 * site, and the node re-raises the site's change events as its own.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
	public class ResourceNode : MonoBehaviour, IMineable
	{
		/// <summary>
		/// Set once cleanup has run, so a manual OnDestroy call followed by Unity's own call
		/// doesn't clear visuals or remove from All twice.
		/// </summary>
		private bool isDestroyed;
		private Harvester _reserver;
		private int _initialAmount;

		protected int _resourceAmount;
		protected ResourceSite _site;

		public ResourceNode prefab;
		[GameDataObjectProperty(typeof(ProductDefinition))]
		public ProductDefinition resourceProduct;
		public ResourceNodeGeneration generation;
		public ResourceNodeVisuals visuals;
		public double cost = 100;

		[UnityEngine.Serialization.FormerlySerializedAs("canBeMinedIfDepleted")]
		public bool canBeHarvestedIfDepleted;
		public AudioEvent buildAudioEvent;

		public bool reserved => _reserver != null;
		public Harvester reserver => _reserver;
		public System.Action<Harvester> OnReserved;

		public virtual bool canBeHarvested => true;

		public System.Action<ResourceNode> OnRemoved;
		public ResourceSite resourceSite {
			get => _site;
			// Moves the amount-changed subscription from the old site to the new one; the equality
			// check keeps the same site from being subscribed twice.
			set {
				if (_site == value)
					return;
				
				if (_site != null) {
					_site.resourceAmountChanged -= OnSiteResourceAmountChanged;
				}

				_site = value;

				if (_site != null) {
					_site.resourceAmountChanged += OnSiteResourceAmountChanged;
				}
			}
		}

		protected virtual void OnDestroy() {
			if (isDestroyed)
				return;

			visuals?.Clear();
			All?.Remove(this);
			isDestroyed = true;
		}

		public virtual void Initialize(int tileIndex) {
			World.ResourceNodes.resourceNodes[tileIndex] = this;
			visuals.Initialize(this, tileIndex);
			_initialAmount = generation.GetInitialAmount(ManagerBehaviour<GameParametersManager>.instance.difficulty.resourceDifficultyIndex);
			_resourceAmount = _initialAmount;
			All.Insert(this);
		}
		
		public virtual void HarvesterBuilt(Building building) {
			visuals.BuiltOnTop(building);
		}

		public virtual void HarvesterDemolished(Building building) {
			visuals.DemolishedOnTop(building);
		}
		
		public void Reserve(Harvester reserver) {
			// A conflicting reservation is only logged; the new harvester still replaces the old
			// one and OnReserved fires.
			if (reserved && _reserver != reserver) {
				Debug.LogError($"Trying to reserve a {resourceProduct.productName} that has already been reserved by another harvester");
			}

			_reserver = reserver;
			OnReserved?.Invoke(_reserver);
		}
		
		public virtual SavegameResourceNodeData GetSaveData() {
			return new SavegameResourceNodeData {
				index = Tile.GetIndex(transform.position),
				remainingResource = _resourceAmount,
				initialResource = _initialAmount
			};
		}

		private void OnResourceAmountChanged() {
			acs?.Invoke(this, resourceAmount);
		}

		/// <summary>
		/// Site changes are re-raised with this node as sender, so listeners on the node see the
		/// site's shared amount.
		/// </summary>
		private void OnSiteResourceAmountChanged(IMineable mineable, int amount) {
			OnResourceAmountChanged();
		}

		public virtual void LoadSavegameData(SavegameResourceNodeData data) {
			// Initialize rolls a fresh amount first; the saved values then overwrite it.
			Initialize(data.index);
			_initialAmount = data.initialResource;
			_resourceAmount = data.remainingResource;
		}

		public void OnDrawGizmos()
		{
			if (reserved)
			{
				Gizmos.DrawCube(transform.position, Vector3.one);
				Gizmos.DrawLine(transform.position + Vector3.up * 0.5f, _reserver.transform.position + Vector3.up * 0.5f);
				Gizmos.DrawCube(_reserver.transform.position, Vector3.one);
			}
		}

		public int resourceAmount => _site?.resourceAmount ?? _resourceAmount;

		event ResourceAmountChangedEventHandler acs;
		public event ResourceAmountChangedEventHandler resourceAmountChanged {
			add => acs += value;
			remove => acs -= value;
		}

		public bool MineResource(int amount) {
			// With infinite resources mining always succeeds and no amount is consumed.
			if (ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteResources) {
				return true;
			}
			
			if(_site != null) {
				return _site.MineResource(amount);
			}

			// The new amount is clamped to 0..initial. With 50 left, mining 20 gives 30 and
			// returns true. Mining 40 gives 10 and returns false unless the node can be harvested
			// when depleted.
			_resourceAmount = Mathf.Clamp(resourceAmount - amount, 0, _initialAmount);
			if(_resourceAmount <= 0)
				OnDepleted();
			OnResourceAmountChanged();

			return canBeHarvestedIfDepleted || _resourceAmount >= amount;
		}
		
		/// <summary>
		/// Depletion removes the node unless canBeHarvestedIfDepleted keeps it on the map at zero.
		/// </summary>
		public void OnDepleted() {
			if(!canBeHarvestedIfDepleted)
				Remove(this);
		}

		public static ISpatialCollection2D<ResourceNode> All => World.instance?.resourceNodes.resourceNodeQuadTree;

		private static Transform folder => SceneFolders.GetFolder("ResourceNodesFolder");

		/// <summary>
		/// Returns the child of the resource node folder named after the prefab, creating it at the
		/// folder's origin on first use so instances are grouped by prefab.
		/// </summary>
		private static Transform GetModelFolder(string name)
		{
			Transform modelFolder = folder.Find(name);
			if (modelFolder == null)
			{
				GameObject modelFolderGO = new GameObject(name);

				modelFolderGO.transform.parent = folder;
				modelFolderGO.transform.localRotation = Quaternion.identity;
				modelFolderGO.transform.localPosition = Vector3.zero;

				modelFolder = modelFolderGO.transform;
			}

			return modelFolder;
		}
		
		public static ResourceNode Create(ResourceNode prefab, SavegameResourceNodeData savegame) {
			ResourceNode resourceNode = Instantiate(prefab, World.Pos(savegame.index), Quaternion.identity);
			resourceNode.prefab = prefab;
			resourceNode.transform.parent = GetModelFolder(prefab.name);
			resourceNode.LoadSavegameData(savegame);
			
			return resourceNode;
		}

		public static ResourceNode Create(ResourceNode prefab, int tileIndex) {
			if (!prefab)
				throw new NullReferenceException("Cannot create resource node from null prefab!");

			// Water spawners are blocked on land tiles and land spawners on water tiles.
			if (World.Block.IsBlocked(tileIndex, prefab.generation.canSpawnOnWater ? BlockReason.Land : BlockReason.Water)) {
				return null;
			}

			// A node already on the tile is destroyed and replaced by the new one.
			ResourceNode previousResourceNode = All.Get(tileIndex);
			if (previousResourceNode != null) {
				Destroy(previousResourceNode.gameObject);
			}

			// The prefab's block bits are OR-ed in, leaving other block reasons on the tile
			// intact; Remove clears just these bits again.
			World.Block.blocked[tileIndex] |= prefab.generation.blockReason;

			var newNode = Instantiate(prefab.gameObject, World.Pos(tileIndex), Quaternion.identity).GetComponent<ResourceNode>();
			newNode.prefab = prefab;
			newNode.transform.parent = GetModelFolder(prefab.name);
			newNode.Initialize(tileIndex);

			return newNode;
		}

		public static void Remove(ResourceNode node)
		{
			int index = Tile.GetIndex(node.transform.position);
			World.ResourceNodes.resourceNodes[index] = null;
			World.Block.blocked[index] &= ~node.generation.blockReason;
			node.resourceSite?.RemoveNode(node);
			node.OnRemoved?.Invoke(node);
			Destroy(node.gameObject);
		}
	}
}
