/*
 * Keeps the list of modules attached to a building and caps how many can be built. StartBuildNode
 * opens build mode for the module prefab with this object as context, matching the last module's
 * rotation. OnBuildingCreatedInContext then adds and initializes the new module and raises
 * onModuleBuilt. Demolishing the owner demolishes each module, and after loading, each saved
 * module is initialized again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	[RequireComponent(typeof(Building))]
	public class ModuleOwner : BuildingBehaviour
	{
		public int maxModuleCount = 5;
		public int radius = 10;

		[FormerlySerializedAs("ModulePrefab")]
		[GameDataObjectProperty(typeof(Building))]
		[SerializeField]
		public Building modulePrefab;

		[SavegameSerialized]
		public List<Module> modules = new List<Module> ();

		public event Action<Module> onModuleBuilt;
		public event Action<Module> onModuleRemoved;

		public int moduleCount { get { return modules.Count; } }

		public bool canBuildModules {
			get {
				return modulePrefab != null && moduleCount < maxModuleCount;
			}
		}

		readonly List<int> moduleTiles = new List<int>(0);

		#region Properties

		private IProductStorage productStorage
		{
			get
			{
				if (_productStorage == null)
					_productStorage = GetComponent<IProductStorage>();
				return _productStorage;
			}
		}

		public Recipe currentRecipe { get { return building.recipeUser.currentRecipe; } }

		#endregion

		#region Fields

		private IProductStorage _productStorage;

		#endregion

		public void Awake() {
			building.onDemolish += OnDemolish;
		}

		private void OnDemolish(Building b, IActor demolisher, IActor owner) {
			// Iterates a pooled copy, since demolishing modules can shrink the list through
			// Module.OnDestroy.
			var modulesCopy = ListPool<Module>.Get(modules);
			foreach (var module in modulesCopy) {
				module.building.OnDemolish(demolisher);
			}
			ListPool<Module>.Return(modulesCopy);
		}

		public void StartBuildNode() {
			if (modulePrefab == null || moduleCount >= maxModuleCount) {
				return;
			}
				
			BuildBuildingMode.instance.PrepareAndStart (modulePrefab, null, null, gameObject);

			if (moduleCount > 0) {
				BuildBuildingMode.instance.rotation = (Direction)Tile.GetDirection (modules [moduleCount - 1].building.transform.rotation);
			}

			var outline = GetComponent<BuildingOutline> ();
			if (outline) {
				outline.ToggleHighlight (true, true);
			}
		}

		public void OnBuildingCreatedInContext(Building building) {
			var module = building.module;
			if (module != null) {
				// The Contains check avoids duplicates for modules already listed, but Initialize
				// and the event still run for them.
				if (!modules.Contains(module)) {
					modules.Add(module);
				}
					
				module.Initialize(this);

				onModuleBuilt?.Invoke (module);
			}
		}

		public void Remove(Module module) {
			if (modules.Contains(module)) {
				modules.Remove(module);

				onModuleRemoved?.Invoke (module);
			}
		}

		public void AfterSavegameLoad ()
		{
			foreach (var module in this.modules) {
				module.Initialize (this);
			}
		}

		public bool IsWithinRange(int tile) {
			// Both sides are rounded up to whole tiles: with radius 10, a distance of 10.3 rounds
			// to 11 and is out of range.
			return Mathf.CeilToInt(Tile.Distance(tile, this.building.tile)) <= Mathf.CeilToInt((float)radius);
		}
	}
}
