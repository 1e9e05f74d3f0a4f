/*
 * Gathers from resource nodes near its tile on behalf of the GathererHub it is attached to.
 * Initialize links the hub and tile. It then reserves up to maxResources of the closest nodes that
 * yield the hub's output, hold at least consumption, can be harvested and are unreserved. When
 * nodes are in use, each StartWork mines one reserved node in round-robin order. The Produce
 * delegate, run by the hub, advances currentProgress and, at 1, stops work and stores the hub's
 * output. With maxResources at 0 or below, no nodes are used and speed is just efficiency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata.Events;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[Serializable]
	public class Harvester : Module
	{
		[FormerlySerializedAs("Radius")]
		public float radius = 2f;
		public int maxResources = 1;
		public int consumption = 1;

		[Range(0f, 1f)]
		public float minGuaranteedProductionSpeed;

		[SavegameSerialized]
		public GathererHub hub;

		public bool isWorking { get { return building.IsStateFlagSet (BuildingStateFlags.IsWorking); } set { building.SetStateFlag (BuildingStateFlags.IsWorking, value); } }
		/// <summary>
		/// Setting clamps to the 0..1 range, so 1.5 becomes 1.
		/// </summary>
		public float efficiency { get { return _efficiency; } set { _efficiency = Mathf.Clamp01 (value); } }

		public RecipeUser.ProductionUpdateDelegate productionDelegate { get { return _productionUpdateDelegate; } }

		protected IProductStorage storage { get { return _storage.Get(this); } }

		#region Fields

		/// <summary>
		/// Nodes reserved by this harvester; destroyed entries are pruned when HasResources or
		/// UpdateResources run.
		/// </summary>
		protected List<ResourceNode> _resources = new List<ResourceNode> ();
		private int _myTile;

		private Func<ResourceNode, bool> _resourceFilterFunc;
		private Comparison<ResourceNode> _compareResourcesByDistanceDelegate;

		protected float _efficiency = 1f;
		/// <summary>
		/// Round-robin position in _resources of the next node to mine.
		/// </summary>
		private int _currentResourceIndex;

		private RecipeUser.ProductionUpdateDelegate _productionUpdateDelegate;

		#endregion

		#region Properties

		private LazyComponentRef<IProductStorage> _storage;

		#endregion

		public override void Initialize (ModuleOwner owner)
		{
			base.Initialize (owner);

			this.hub = owner.GetComponent<GathererHub>();

			// The tile is fixed at initialization and is the centre for both the node search and
			// the distance sort.
			_myTile = Tile.GetIndex(transform.position);
			UpdateResources ();
		}

		/// <summary>
		/// Without a hub, or with maxResources at 0 or below, this always reports resources.
		/// Otherwise a kept node counts if it can be harvested when depleted or still holds
		/// consumption, and failing that, any matching free node in radius counts.
		/// </summary>
		public bool HasResources() {
			if (!this.hub) {
				return true;
			}

			if (maxResources <= 0) {
				return true;
			}

			for (int i = _resources.Count - 1; i >= 0; i--) {
				var resource = _resources [i];
				if (!resource) {
					_resources.RemoveAt (i);
					continue;
				}

				if (resource.canBeHarvestedIfDepleted || resource.resourceAmount >= consumption) {
					return true;
				}
			}

			return ResourceNode.All.Any(Tile.GetIndex(transform.position), radius, _resourceFilterFunc);
		}

		public virtual bool CanStartWork() {
			if (isWorking) {
				return false;
			}

			var canWorkState = building.IsStateFlagSet(BuildingStateFlags.CanWork);
			if (!canWorkState) {
				return false;
			}

			// Refuses to start when storage cannot take the recipe result, so finished output has
			// somewhere to go.
			if (storage != null && !StorageHelper.CanStore(storage, hub.currentRecipe.result)) {
				return false;
			}

			if (maxResources > 0) {
				// Refreshes reservations first, so a harvester whose nodes were destroyed can pick
				// up new ones before being judged.
				UpdateResources();
				if (_resources.Count == 0) {
					return false;
				}
			}

			return true;
		}

		public virtual void StartWork() {
			isWorking = true;

			if (maxResources <= 0) {
				return;
			}

			// Mining happens once, at the start of a cycle, not on every production step.
			UpdateResources();

			if (_resources.Count == 0) {
				Debug.LogError ("No resource to harvest.");
				StopWork ();
				return;
			}

			var resource = _resources [_currentResourceIndex];
			// A destroyed node, or one whose MineResource returns false, is dropped from the list;
			// the event below is still sent for it.
			if (!resource || !resource.MineResource(consumption)) {
				_resources.RemoveAt(_currentResourceIndex);
			}

			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new MineResourceEvent(resource, building.buildingOwner));

			if (_resources.Count > 0) {
				// Wraps round robin with the modulo, so index 2 with 3 nodes moves to 0.
				_currentResourceIndex = (_currentResourceIndex + 1) % _resources.Count;
			} else {
				_currentResourceIndex = 0;
			}
		}

		public void StopWork() {
			// Zeroing progress means the next cycle starts fresh, so the hub's InitializeWork
			// consumes ingredients again.
			currentProgress = 0f;
			isWorking = false;
		}

		protected virtual RecipeUser.ProductionStatus Produce(float timeDelta) {
			var status = new RecipeUser.ProductionStatus (0, false, false);

			// Returns zero work while idle or while CanWork is cleared; progress is paused, not
			// lost.
			if (!isWorking ||
				!building.IsStateFlagSet(BuildingStateFlags.CanWork)) {

				return status;
			}

			status.workAmount = 1;

			// Example: timeDelta 0.5, hub speed 1, realTime 10 and harvester speed 0.5 add 0.025
			// per call.
			currentProgress += GetProductionDelta (timeDelta);
			if (currentProgress >= 1f) {
				StopWork ();

				status.complete = true;

				if (storage != null) {
					var product = hub.currentOutput;
					storage.Put (product.definition, product.amount, null);
				}
			}

			return status;
		}

		protected float GetProductionDelta(float timeDelta) {
			// Gives the fraction of one cycle done in this step: elapsed time over recipe time,
			// scaled by the hub's combined speed modifiers and this harvester's speed.
			return timeDelta * (hub.GetFinalProductionSpeed(ProductionSpeedModifierType.ALL) / hub.currentRecipe.realTime) * GetProductionSpeed();
		}

		protected virtual float GetProductionSpeed() {
			if (maxResources <= 0) {
				return _efficiency;
			}

			var nonDepleted = 0;
			foreach (var resource in _resources) {
				if (resource.resourceAmount > 0) {
					nonDepleted++;
				}
			}

			// Example: 1 of 2 nodes non-depleted with efficiency 1 gives 0.5, and a
			// minGuaranteedProductionSpeed of 0.6 lifts it to 0.6. With no node left, the minimum
			// still applies.
			return Mathf.Clamp((float)nonDepleted / maxResources * _efficiency, minGuaranteedProductionSpeed, 1f);
		}

		private void UpdateResources() {
			if (!this.hub) {
				return;
			}

			// Clean up, then grab new resources
			for (int i = _resources.Count - 1; i >= 0; i--) {
				if (!_resources [i]) {
					_resources.RemoveAt (i);
				}
			}

			// Tops the list up to maxResources; a gap of zero or less reserves nothing.
			ReserveClosestNodes (maxResources - _resources.Count);
			// Pulls the round-robin index back after the list shrinks, so index 4 with 2 nodes
			// becomes 1.
			_currentResourceIndex = Mathf.Clamp (_currentResourceIndex, 0, _resources.Count-1);
		}

		/// <summary>
		/// Returns how many nodes were reserved, taking the closest first, capped by the number
		/// found.
		/// </summary>
		private int ReserveClosestNodes(int count) {
			if (count <= 0) {
				return 0;
			}

			var foundResources = ListPool<ResourceNode>.Get();
			if (!ResourceNode.All.SearchObjects(_myTile, radius, foundResources, _resourceFilterFunc)) {
				return 0;
			}
			foundResources.Sort(_compareResourcesByDistanceDelegate);

			count = Mathf.Min (count, foundResources.Count);

			for (int i = 0; i < count; i++) {
				var resource = foundResources [i];
				// Reserving marks the node so that NodeFilter in other harvesters skips it.
				resource.Reserve (this);
				_resources.Add (resource);
			}

			ListPool<ResourceNode>.Return(foundResources);

			return count;
		}

		/// <summary>
		/// Compares against the hub's current output, so the set of accepted nodes follows the
		/// recipe. Nodes already in this harvester's list are excluded.
		/// </summary>
		private bool NodeFilter(ResourceNode node) {
			return node.resourceProduct == this.hub.currentOutput.definition && 
				node.resourceAmount >= consumption &&
				node.canBeHarvested &&
				!node.reserved &&
				!_resources.Contains (node);
		}

		private int CompareResourcesByDistance(ResourceNode resource, ResourceNode otherResource) {
			var index = Tile.GetIndex (resource.transform.position);
			var otherIndex = Tile.GetIndex (otherResource.transform.position);

			// Squared distances give the same ordering without a square root.
			var distSq = Tile.DistanceSq (index, _myTile);
			var otherDistSq = Tile.DistanceSq (otherIndex, _myTile);

			return distSq.CompareTo (otherDistSq);
		}

		#region MonoBehaviour functions

		/// <summary>
		/// Delegates are cached once so searches, sorts and the hub's production loop reuse the
		/// same instances.
		/// </summary>
		void Awake() {
			_resourceFilterFunc = NodeFilter;
			_compareResourcesByDistanceDelegate = CompareResourcesByDistance;
			_productionUpdateDelegate = Produce;
		}

		#endregion

		#region ISavegameSerializable implementation

		public void AfterSavegameLoad ()
		{
			// The working flag is cleared but currentProgress is kept, so the hub can restart this
			// harvester without consuming ingredients again.
			isWorking = false;
			UpdateResources ();
		}

		#endregion
	}
}
