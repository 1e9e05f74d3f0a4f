using System;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata {
	/// <summary>
	/// Keeps the buildings in its tile area of effect whose connections match its own, and
	/// registers their IDiscoverable components both ways.
	/// </summary>
	public class BuildingDiscoverer : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IWorldReadyListener, IAreaOfEffectProvider {

		//serialzed
		[FormerlySerializedAs("aoeRadius")]
		public float baseRadius;
		private List<IDiscoverable> _discoverables;
		private HashSet<int> _aoeTiles;
		//setup of buildings behaviours means that aoeRadius is not consistent at buildingdiscoverer.Awake() function
		//thus delay initialization, cache only after full (or all?) Awake() calls of all buildings
		private LazyComponentRef<BuildingAoEModifier> _aoeModifier;

		private HashSet<int> _knownBuildingsLookup;
		private List<Building> _knownBuildings = new List<Building>();

		/// <summary>
		/// Radius rounded up to whole tiles; it stays 0 until UpdateAoECache runs, and until then
		/// IsWithinRange sees no tiles.
		/// </summary>
		private int aoeRadiusCached;

		//properties
		public float aoeRadius {
			get { return aoeRadiusCached; }
		}

		public ReadOnlyList<IDiscoverable> discoverables {
			get { return new ReadOnlyList<IDiscoverable>(_discoverables); }
		}

		BuildingAoEModifier aoeModifier { get { return _aoeModifier.Get(this); } }

		//events
		public event Action discoverablesUpdated;
		public event Action<BuildingDiscoverer, IDiscoverable> discoverableRegistered;
		public event Action<BuildingDiscoverer, IDiscoverable> discoverableUnregistered;

		#region IAoE + aoeModifier interface realization

		public int aoePriority {
			get { return 1000; }
		}

		public bool isEnabled {
			get { return true; }
		}

		public int GetAoERadius(int modifierIndex) {
			// With no modifier the bonus is 0, so the radius is the base radius rounded up.
			float aoeModifier = !this.aoeModifier ? 0f : this.aoeModifier.modifierValues[modifierIndex];
			return Mathf.CeilToInt(baseRadius + aoeModifier);
		}

		public int GetAoEModifier() {
			return !aoeModifier ? Mathf.CeilToInt(baseRadius) : GetAoERadius(aoeModifier.modifierValueIndex);
		}

		#endregion

		private void OnBuildingRegistered(Building building) {
			int tileOfBuilding = Tile.GetIndex(building.transform.position);
			// Only the building's origin tile is tested, so a building that overlaps the area but
			// has its origin outside it is ignored.
			if (!IsWithinRange(tileOfBuilding)) {
				return;
			}

			//perform additional checks if neccessary
			RegisterDiscoverables(building);
		}

		private void OnBuildingDestroyed(Building building) {
			UnregisterDiscoverables(building);
		}

		/// <summary>
		/// Method trigerred by Connection(s) projection updates on BuildingManager's side.
		///
		/// The main (so far) Discoverable validation method (for BuildingDiscoverer. IDiscoverable does their testing).
		/// </summary>
		/// <param name="building"></param>
		public void UpdateDiscoverables(Building building) {
			// Unregistering first clears the building from the known lookup; if that were skipped,
			// RegisterDiscoverables would reject it as a duplicate.
			UnregisterDiscoverables(building);
			RegisterDiscoverables(building);
		}

		/// <summary>
		///
		/// !!!Do not use! Called by BuildingDiscoverer, or on load by BuildingManager!!!
		/// 
		///
		/// Loads i-discoverables on discovered building into BuildingDiscoverer
		/// </summary>
		/// <param name="building"></param>
		public bool RegisterDiscoverables(Building building) {
			// Instance-ID lookup keeps a building from registering twice. It is marked known even
			// when none of its discoverables pass the checks.
			if (!_knownBuildingsLookup.Add(building.GetInstanceID()))
				return false;
			else
				_knownBuildings.Add(building);

			// The pooled list is returned after use; a reference to it must not be kept.
			List<IDiscoverable> list = ListPool<IDiscoverable>.Get();

			building.GetComponents<IDiscoverable>(list);

			foreach (var discoverable in list) {
				RegisterDiscoverable(building, discoverable);
			}
			ListPool<IDiscoverable>.Return(list);

			return true;
		}

		public void UnregisterDiscoverables(Building building) {
			if (!_knownBuildingsLookup.Remove(building.GetInstanceID()))
				return;
			else
				_knownBuildings.Remove(building);

			List<IDiscoverable> list = ListPool<IDiscoverable>.Get();

			building.GetComponents<IDiscoverable>(list);

			foreach (var discoverable in list) {
				UnregisterDiscoverable(discoverable);
			}
			ListPool<IDiscoverable>.Return(list);

		}

		/// <summary>
		/// after full re-caching. Individual TileScans on is unfesible,
		/// consumes too much time
		/// 
		/// OPERATIONS constrained to O(aoeRadius)
		/// </summary>
		private void FullScan() {

			//Phase 1.
			//update aoeRadius/aoeRadiusCached
			UpdateAoECache();

			//update _aoeTiles cache
			UpdateAoeTiles();

			//phase 2.
			//check for newcomers in the _aoeTiles
			foreach (int tile in _aoeTiles) {
				TileScan(tile);
			}

			//phase 3.
			//check for occlusions in discoveres & _knownBuildings
			for (int i = _knownBuildings.Count - 1; i >= 0; i--) {
				var knownBuilding = _knownBuildings[i];
				int tileOfKnownBuilding = Tile.GetIndex(knownBuilding.transform.position);

				if (!IsWithinRange(tileOfKnownBuilding)) {
					UnregisterDiscoverables(knownBuilding);
				}
			}
		}

		private void UpdateAoeTiles() {
			_aoeTiles.Clear();
			foreach (int tile in Utils.GetIndicesForAoE(Tile.GetIndex(transform.position), aoeRadius)) {
				_aoeTiles.Add(tile);
			}
		}

		/// <summary>
		/// Tile scans for freshly uncovered buildings.
		/// </summary>
		/// <param name="tile"></param>
		private void TileScan(int tile) {
			var building = ManagerBehaviour<BuildingManager>.instance.GetBuilding(tile);
			//check connection and other discoverers behaviours
			if (building && building != this.building) {
				int buildingXY = Tile.GetIndex(building.transform.position);
				if (IsWithinRange(buildingXY)) {
					RegisterDiscoverables(building);
				}
			}
		}

		/// <summary>
		/// Lowest methods performing validation and registration of i-discoverables.
		/// Also beginning of explicit revert chain: RegisterDiscoverable -> IDiscoverable.RegisterDiscoverer ->
		/// OnDiscovererRegistered -> (its validations); if passed -> BuildingDiscoverer.discoverableRegistered += handler (Discoverable.OnBuildingRegistered);
		/// </summary>
		/// <param name="discoveredBuilding"></param>
		/// <param name="discoverable"></param>
		private void RegisterDiscoverable(Building discoveredBuilding, IDiscoverable discoverable) {
			// A discovered building without a connection manager can never match, so it is skipped
			// before the ownership and connection checks.
			if (!discoveredBuilding.connectionManager) {
				return;
			}

			if (!discoverable.CanBeDiscovered(building.GetOwner())) {
				return;
			}
			Connection found, f;
			// A discoverable counts only when the two connection managers share a matching
			// connection.
			if (!Utils.FindConnectionMatches(building.connectionManager, discoveredBuilding.connectionManager, out found, out f))
				return;

			_discoverables.Add(discoverable);
			discoverable.RegisterDiscoverer(this);

			discoverableRegistered?.Invoke(this, discoverable);
		}

		private void UnregisterDiscoverable(IDiscoverable discoverable) {
			// Remove gates the callback, so unregistering a discoverable that is not registered
			// does nothing.
			if (_discoverables.Remove(discoverable)) {
				discoverable.UnregisterDiscoverer(this);

				//for map outliner
				discoverableUnregistered?.Invoke(this, discoverable);
			}
		}

		/// <summary>
		/// Heart of the tile-calc
		/// By was of optimization, use before each ->GetAll() call
		/// IndependentDiscoveryCore.GetUnusedPoints() etc.
		/// </summary>
		/// <param name="tile"></param>
		public bool IsWithinRange(int tile) {
			return _aoeTiles.Contains(tile);
		}

		private void OnAoEModifierChangedCallback(UnlockableModifier modifier, float value) {
			OnAoEModifierChanged();
		}

		private void OnAoEModifierChanged() {
			FullScan();
			discoverablesUpdated?.Invoke();
		}

		/// <summary>
		/// All major Awake methods should invoke instance param	
		/// </summary>
		public void UpdateAoECache() {
			// Has to run before UpdateAoeTiles, which reads aoeRadius.
			aoeRadiusCached = GetAoEModifier();
		}

		#region MonoBehavior overrides

		void Awake() {
			_discoverables = new List<IDiscoverable>();
			_aoeTiles = new HashSet<int>();
			_knownBuildingsLookup = new HashSet<int>();

			building.onDemolish += OnDemolish;
			building.onOwnerChanged += OnOwnerChanged;

			//main registration/deregistration source
			ManagerBehaviour<BuildingManager>.instance.OnBuildingRegistered += OnBuildingRegistered;
			ManagerBehaviour<BuildingManager>.instance.OnBuildingDestroyed += OnBuildingDestroyed;

			//aoemodifier
			if (!!aoeModifier)
				aoeModifier.valueChanged += OnAoEModifierChangedCallback;
		}

		void OnDestroy() {
			if (!!aoeModifier)
				aoeModifier.valueChanged -= OnAoEModifierChangedCallback;

			//component destroy on demolish, thus when switching sceness - full unregistration it is
			if (ManagerBehaviour<BuildingManager>.instance != null) {
				ManagerBehaviour<BuildingManager>.instance.OnBuildingDestroyed -= OnBuildingDestroyed;
				ManagerBehaviour<BuildingManager>.instance.OnBuildingRegistered -= OnBuildingRegistered;
			}
			building.onOwnerChanged -= OnOwnerChanged;
			building.onDemolish -= OnDemolish;
		}

		#endregion

		#region Event handlers

		private void OnDemolish(Building building, IActor demolisher, IActor owner) {
			// Goes backwards because UnregisterDiscoverable removes items from _discoverables. The
			// known-buildings set is left as it is.
			for (int i = _discoverables.Count - 1; i >= 0; i--) {
				IDiscoverable discoverable = _discoverables[i];
				UnregisterDiscoverable(discoverable);
			}
		}

		private void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner) {
			// An owner change can change CanBeDiscovered results, so a full rescan runs.
			for (int i = _knownBuildings.Count - 1; i >= 0; i--) {
				UnregisterDiscoverables(_knownBuildings[i]);
			}
			FullScan();
			discoverablesUpdated?.Invoke();
		}

		#endregion

		#region BuildingBehavior interface realization

		public void OnBuilt(Building building)
		{
			FullScan();
			discoverablesUpdated?.Invoke();
		}

		#endregion

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
			FullScan();
        }
    }
}
