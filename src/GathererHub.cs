/*
 * Drives a recipe-based production building whose output comes from Harvester modules held by a
 * sibling ModuleOwner. When production may start, the hub picks the first harvester that can start
 * work and suits the current recipe. It consumes the recipe ingredients only if that harvester has
 * no progress, starts it, and returns the harvester's own update delegate, so the base production
 * loop advances that harvester directly. The building's IsWorking flag stays set while some
 * harvester works or another can start. Selecting a new recipe retargets the module prefab and,
 * when enabled, replaces each module built from a different prefab.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	public class GathererHub : RecipeUser
	{
		public bool rebuildHarvestersAccordingToRecipe;

		public ModuleOwner moduleOwner { get { return _moduleOwner.Get(this); } }
		/// <summary>
		/// Production counts only when at least one module exists and the IsWorking flag is set;
		/// CanStartProducing keeps that flag current.
		/// </summary>
		public override bool isProducing { get { return moduleOwner.moduleCount > 0 && building.IsStateFlagSet(BuildingStateFlags.IsWorking); } }
		/// <summary>
		/// Scales production by module count with a floor of 1, so zero modules give 1 and three
		/// modules give 3.
		/// </summary>
		protected override int productionFactor { get { return Mathf.Max(1, moduleOwner.moduleCount); } }

		#region Properties

		private LazyComponentRef<ModuleOwner> _moduleOwner;

		#endregion

		#region Fields

		private ProductionUpdateDelegate _emptyProductionDelegate;

		#endregion

		#region MonoBehaviour functions

		public override void Awake ()
		{
			base.Awake ();
			// Cached once so StartProducing can return the same delegate instance whenever no
			// harvester is found.
			_emptyProductionDelegate = EmptyProduction;
		}

		#endregion

		#region IActorOwned

		protected override void OnOwnerChanged (IActorOwned obj, IActor oldOwner, IActor newOwner)
		{
			base.OnOwnerChanged (obj, oldOwner, newOwner);

			// A change of owner halts every harvester, which resets its progress and its IsWorking
			// flag.
			foreach (Module module in moduleOwner.modules) {
				var harvester = module as Harvester;
				if (harvester == null) {
					continue;
				}

				harvester.StopWork ();
			}
		}

		#endregion

		protected override bool CanStartProducing ()
		{
			bool canStartProducing = base.CanStartProducing ();

			// Despite its name, this becomes true when some harvester is still working; the loop
			// stops at the first such harvester.
			bool hasOneStopWorking = false;
			foreach (Module module in moduleOwner.modules) {
				var harvester = module as Harvester;
				if (harvester == null) {
					continue;
				}

				if ((hasOneStopWorking = harvester.isWorking)) {
					break;
				}
			}

			Harvester suitableHarvester;
			// A harvester that already has progress may resume even when the base check returns
			// false, because ingredients are consumed only when a cycle starts from zero.
			bool canStartWorking = TryFindSuitableHarvester(out suitableHarvester) && (canStartProducing || suitableHarvester.currentProgress > 0f);

			// Keeps the hub marked as working while a harvester is mid-cycle even if no new one
			// can start, so isProducing does not drop between cycles.
			building.SetStateFlag(BuildingStateFlags.IsWorking, hasOneStopWorking || canStartWorking);

			return canStartWorking;
		}

		/// <summary>
		/// Returns true for the first non-null harvester, in module order, that reports
		/// CanStartWork and that the current recipe accepts. Callers read the out value only when
		/// the result is true.
		/// </summary>
		private bool TryFindSuitableHarvester(out Harvester harvester) {
			harvester = null;
			foreach (Module module in moduleOwner.modules) {
				harvester = (module != null) ? (module as Harvester) : null;

				if (harvester && harvester.CanStartWork() && currentRecipe.IsSuitableModule(harvester)) {
					return true;
				}
			}

			return false;
		}

		protected override ProductionUpdateDelegate StartProducing ()
		{
			Harvester harvester;
			if (TryFindSuitableHarvester(out harvester)) {
				// Runs before StartWork so ingredients are paid for only on a fresh cycle;
				// StartWork then mines a resource node.
				InitializeWork (harvester.currentProgress);
				harvester.StartWork ();
				return harvester.productionDelegate;
			}

			Debug.LogError ("Could not find a suitable harvester to start work");
			return _emptyProductionDelegate;
		}

		protected override float GetProgress ()
		{
			// Progress is read from the first module only, and it is 0 when there are no modules.
			return (moduleOwner.moduleCount <= 0) ? 0f : moduleOwner.modules[0].currentProgress;
		}

		protected virtual void InitializeWork (float progress)
		{
			// A harvester at 0 progress begins a new cycle and pays for ingredients; one resumed
			// at, say, 0.4 has already paid.
			if (Mathf.Approximately (progress, 0f)) {
				ConsumeIngredients (currentRecipe.ingredients);
			}
		}

		public static RecipeUser.ProductionStatus EmptyProduction(float time)
		{
			// Fallback status used when no harvester could start; the time argument is ignored.
			return new RecipeUser.ProductionStatus(0, true, true);
		}

		protected virtual void UpdateModuleOwner() {
			// Only the first required module becomes the prefab for new modules; a recipe with
			// none leaves the previous prefab in place.
			if (currentRecipe.requiredModules != null && currentRecipe.requiredModules.Length > 0) {
				moduleOwner.modulePrefab = currentRecipe.requiredModules[0];
			}
		}

		protected override void NewRecipeWasSelected (Recipe oldRecipe)
		{
			base.NewRecipeWasSelected (oldRecipe);

			UpdateModuleOwner();

			// Rebuilding needs a first required module, because RebuildModules compares each
			// module against it.
			if (rebuildHarvestersAccordingToRecipe && currentRecipe && currentRecipe.requiredModules != null && currentRecipe.requiredModules.Length > 0) {
				RebuildModules ();
			}
		}

		private void RebuildModules ()
		{
			// Iterates a pooled copy because demolishing a module may remove it from the live list
			// through Module.OnDestroy.
			var modules = ListPool<Module>.Get(moduleOwner.modules);
			var resultBuffer = ListPool<int>.Get();

			foreach (Module module in modules) {
				// Modules already built from the required prefab are kept as they are.
				if (module.building.prefab == currentRecipe.requiredModules[0]) {
					continue;
				}

				int modulePositionX;
				int modulePositionY;

				// Position, rotation and owner are read before OnDemolish so the replacement goes
				// in the same place, facing the same way.
				Tile.GetCoordinates(module.building.tile, out modulePositionX, out modulePositionY);

				var rotation = module.building.rotation;
				var moduleOwner = module.building.buildingOwner;
				var oldModule = module.building;

				module.building.OnDemolish(moduleOwner);

				Building building = Building.Create(currentRecipe.requiredModules[0], modulePositionX, modulePositionY, rotation, moduleOwner, null);
				// Registers the replacement with this hub's ModuleOwner, which adds and
				// initializes it. The local moduleOwner variable shadows the property and holds
				// the building's owner.
				this.moduleOwner.OnBuildingCreatedInContext(building);

				resultBuffer.Clear();
				building.topology.GetAffectedTiles(resultBuffer);

				World.instance.visuals.SetFlat(resultBuffer, true);

				// Repoints the undo history from the demolished module to its replacement.
				ManagerBehaviour<BuildModeUndo>.instance.ReplaceEntry(oldModule, building);

				Utils.Invoke(building, (IBuildingBuiltCallbackReceiver x, Building y) => {
					x.OnBuilt(y);
				});
			}

			ListPool<int>.Return(resultBuffer);
			ListPool<Module>.Return(modules);
		}


		public override void AfterSavegameLoad ()
		{
			base.AfterSavegameLoad ();

			// modulePrefab is not marked SavegameSerialized, so it is derived again from the
			// restored recipe.
			UpdateModuleOwner();
		}
	}
}
