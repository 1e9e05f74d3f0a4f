/*
 * Runs the active scenario during play. When the world becomes ready it copies the definition's
 * data, builds one instance per objective, per objective's constraint and per global constraint,
 * and subscribes to day ends, building changes and player actions. Actions and day-end polls
 * complete objectives or fail the scenario, and a win is judged by win-one or win-all rules over
 * normal objectives. It also gates building and demolition through the scenario's restrictions,
 * and it overrides game speed while editing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ProjectAutomata.ScenarioEndPanel;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class ScenarioManager : ManagerBehaviour<ScenarioManager>,
		IWorldReadyListener, IBuildingValidator, IDemolishValidator, IGameSpeedOverride, ILateWorldReadyListener
	{
		[SavegameSerialized]
		public ScenarioDefinition scenario;

		public WorldStartupParameters worldStartupParameters;

		[SavegameSerialized]
		public bool usedCheats;

		/// <summary>
		/// Null when no scenario is set; Unity's object test also treats a destroyed definition as
		/// missing.
		/// </summary>
		public ScenarioParameters scenarioParameters => scenario ? scenario.scenarioParameters : null;
		public WorldData scenarioWorldData => scenario ? scenario.worldData : null;

		/// <summary>
		/// A heightmap found in game data takes priority over one that SetScenario loaded from a
		/// file.
		/// </summary>
		public Texture2D scenarioHeightmap => assetHeightmap ? assetHeightmap : importedHeightmap;

		public bool isEditing { get; set; }

		public bool hasScenario { get; private set; }
		/// <summary>
		/// The event handlers below check this first, so after a win or a failure no more actions,
		/// polls or building changes are processed.
		/// </summary>
		public bool isScenarioActive => hasScenario && !hasScenarioCompleted && !hasScenarioFailed;
		
		public event Action OnScenarioFailEvent;
		public event Action OnScenarioCompleteEvent;

		[SerializeField]
		private ScenarioEndUIViewModel endUi;
		[SerializeField]
		public bool hasScenarioCompleted, hasScenarioFailed;
		
		// Order and number of objectives does not change after loading in.
		private ScenarioObjective[] objectiveInstances;
		/// <summary>
		/// Indexed like objectiveInstances: one constraint per objective pair, sized by the
		/// objective count; null for a pair without a constraint.
		/// </summary>
		private ScenarioConstraint[] constraintInstances;
		
		/// <summary>
		/// One instance per entry in scenarioParameters.constraints. These are checked whether or
		/// not any objective is done.
		/// </summary>
		private ScenarioConstraint[] globalConstraintInstances;

		private Texture2D assetHeightmap;
		private Texture2D importedHeightmap;

		/// <summary>
		/// Indexed like objectiveInstances. A slot counts as completed only when its objective
		/// reference is set, so default entries mean not completed.
		/// </summary>
		[SavegameSerialized]
		private CompletedObjective[] completedObjectives;
		/// <summary>
		/// When a savegame restores this, InitializeScenario keeps it rather than cloning the
		/// asset's data again.
		/// </summary>
		[SavegameSerialized]
		private ScenarioData scenarioData;

		public readonly ScenarioTrackerRecipeUsers recipeUserTracker = new ScenarioTrackerRecipeUsers();
		private HeightmapImporter heightmapImporter = new HeightmapImporter();
		readonly HashSet<Building> restrictedBuildings = new HashSet<Building>();

		/// <summary>
		/// Registering with both managers makes them consult Validate and CanBuild below.
		/// </summary>
		private void Awake()
		{
			DemolishManager.instance.RegisterValidator(this);
			BuildingManager.instance.RegisterValidator(this);
		}

		/// <summary>
		/// Only the imported heightmap is destroyed, because the asset heightmap belongs to game
		/// data.
		/// </summary>
		public override void OnDestroy()
		{
			base.OnDestroy();

			ClearScenarioData();
			if (importedHeightmap)
			{
				Destroy(importedHeightmap);
			}
		}

		/// <summary>
		/// Looks the heightmap name up in game data first. On a miss it loads the file into a new
		/// texture and destroys that texture if loading fails, so scenarioHeightmap then reports no
		/// heightmap.
		/// </summary>
		public void SetScenario(ScenarioDefinition scenario)
		{
			this.scenario = scenario;
			if (scenario)
			{
				assetHeightmap = GameData.instance.GetAsset<Texture2D>(scenario.heightmapName);
				if (!assetHeightmap)
				{
					importedHeightmap = new Texture2D(0, 0);
					if (!heightmapImporter.LoadTexture(scenario.heightmapName, importedHeightmap, false))
					{
						Destroy(importedHeightmap);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing without a scenario. The instances' own world-ready callbacks run after
		/// InitializeScenario, because that is where the instances are created.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			hasScenario = (scenario != null);
			if (hasScenario)
			{
				TimeManager.instance.onDayEnd += OnDayEnd;
				BuildingManager.instance.OnBuildingDestroyed += OnBuildingDestroyed;
				BuildingManager.instance.OnBuildingRegistered += OnBuildingRegistered;
				EventDispatcher.instance.AddReceiver<GameActionPerformedEvent>(this, OnGameActionPerformed);
				
				InitializeScenario();

				foreach (var o in objectiveInstances.OfType<IWorldReadyListener>())
				{
					o.OnWorldBecameReady(isLoadedFromSavegame);
				}

				foreach (var o in constraintInstances.OfType<IWorldReadyListener>())
				{
					o.OnWorldBecameReady(isLoadedFromSavegame);
				}

				foreach (var o in globalConstraintInstances.OfType<IWorldReadyListener>())
				{
					o.OnWorldBecameReady(isLoadedFromSavegame);
				}
			}
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			// do this in late ready as WorldEventManager's world ready could be called AFTER scenario manager's world ready;
			// any of the permanent events we receive (e.g. tradeCenter) will be replaced
			if(!isLoadedFromSavegame && hasScenario)
			{
				ApplyPermanentEvents();
			}
		}
		
		/// <summary>
		/// Handles each action in this order. First it completes every pending objective the action
		/// satisfies. Then it fails the scenario on the first constraint of a pending objective
		/// that reports failure, and after that on the first global constraint that does. Only when
		/// nothing fails does it check for a win. An objective completed by this action already
		/// counts as completed, so its constraint is skipped in the same call.
		/// </summary>
		private void OnGameActionPerformed(GameActionPerformedEvent e)
		{
			if (e.performer != Player.localPlayer) return;
			if (!isScenarioActive) return;
			
			for (var idx = 0; idx < objectiveInstances.Length; idx++)
			{
				var objective = objectiveInstances[idx]; 
				if (IsCompleted(idx)) continue;
				if (!objective.CheckCompleted(e.action)) continue;
				CompleteObjective(idx);
			}

			for (var idx = 0; idx < constraintInstances.Length; idx++)
			{
				if (IsCompleted(idx) || !constraintInstances[idx]) continue;
				if (!constraintInstances[idx].CheckFailed(e.action)) continue;
				OnScenarioFail();
				return;
			}

			for (var idx = 0; idx < globalConstraintInstances.Length; idx++)
			{
				// Global constraints are checked without regard to objective completion.
				if (!globalConstraintInstances[idx].CheckFailed(e.action)) continue;
				OnScenarioFail();
				return;
			}

			CheckHasScenarioCompleted();
		}

		/// <summary>
		/// Asks only pending objectives that enable polling. Exceptions are logged and not
		/// rethrown, so they do not escape the day-end event.
		/// </summary>
		private void PollActiveObjectives(GameDate date)
		{
			try
			{
				for (var idx = 0; idx < objectiveInstances.Length; idx++)
				{
					if (IsCompleted(idx)) continue;
					if (!objectiveInstances[idx].pollingEnabled) continue;
					if (!objectiveInstances[idx].PollCompletedOnDayEnd(date)) continue;
					CompleteObjective(idx);
				}

				CheckHasScenarioCompleted();
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("Exception in {0}", nameof(PollActiveObjectives));
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Stops at the first constraint that reports failure, so at most one fail event is raised
		/// per poll.
		/// </summary>
		private void PollActiveConstraints()
		{
			try
			{
				for (var idx = 0; idx < constraintInstances.Length; idx++)
				{
					if (IsCompleted(idx) || !constraintInstances[idx]) continue;
					if (!constraintInstances[idx].pollingEnabled) continue;
					if (!constraintInstances[idx].PollFailed()) continue;
					OnScenarioFail();
					return;
				}

				foreach (var constraint in globalConstraintInstances)
				{
					if (!constraint.pollingEnabled) continue;
					if (!constraint.PollFailed()) continue;
					OnScenarioFail();
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("Exception in {0}", nameof(PollActiveConstraints));
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Objectives are polled before constraints, so an objective that completes today exempts
		/// its constraint from today's constraint poll.
		/// </summary>
		private void OnDayEnd(GameDate today)
		{
			if (!isScenarioActive) return;

			PollActiveObjectives(today);
			PollActiveConstraints();
		}

		private void OnScenarioFail()
		{
			hasScenarioFailed = true;
			OnScenarioFailEvent?.Invoke();
		}

		/// <summary>
		/// The event fires before the instances are cleared. A listener calling GetFinalScore
		/// during the event still gets the global constraint scores; later calls, made after the
		/// clear, get only the recorded objective scores.
		/// </summary>
		private void OnScenarioComplete()
		{
			hasScenarioCompleted = true;
			OnScenarioCompleteEvent?.Invoke();

			ClearScenarioData();
		}

		/// <summary>
		/// Copies the restricted buildings into a set so CanBuild can look them up quickly.
		/// </summary>
		private void CacheScenarioProperties()
		{
			restrictedBuildings.Clear();
			foreach (var b in scenarioParameters.restrictedBuildings)
			{
				restrictedBuildings.Add(b);
			}
		}

		/// <summary>
		/// Sizes every per-objective array, constraintInstances included, to the objective count,
		/// and sizes the global array to the constraint count. It destroys instances left from an
		/// earlier run. It then fills missing data before instantiating, because
		/// InstantiateElements reads the data slots that ValidateScenarioData fills.
		/// </summary>
		private void InitializeScenario()
		{
			var objsCount = scenarioParameters.objectives.Length;
			var constraintsCount = scenarioParameters.constraints.Length;

			// initialize storage that will be saved, validate and prepare scenario state.
			if (scenarioData == null)
			{
				scenarioData = scenario.scenarioData?.Clone() ?? new ScenarioData();
			}

			CacheScenarioProperties();
			recipeUserTracker.RegisterAllBuildings();

			objectiveInstances?.DestroyAll();
			constraintInstances?.DestroyAll();
			globalConstraintInstances?.DestroyAll();

			// Array.Resize creates the array when it is null and otherwise truncates it or pads it
			// with default entries; for example, 3 saved entries and 4 objectives leave slot 3 not
			// completed.
			Array.Resize(ref completedObjectives, objsCount);
			objectiveInstances = new ScenarioObjective[objsCount];
			constraintInstances = new ScenarioConstraint[objsCount];
			globalConstraintInstances = new ScenarioConstraint[constraintsCount];

			ValidateScenarioData();
			InstantiateElements();
			
			// Saved completions from a loaded game are kept, resized to the objective count above.
		}
		
		/// <summary>
		/// Creates data only for null slots, so data restored from a save is kept. Objective data
		/// is created only for pairs that have an objective, while every global constraint gets
		/// data.
		/// </summary>
		private void ValidateScenarioData()
		{
			var objsCount = scenarioParameters.objectives.Length;
			var constraintsCount = scenarioParameters.constraints.Length;

			Utils.InitializeOrResize(ref scenarioData.objectivesData, objsCount);
			Utils.InitializeOrResize(ref scenarioData.constraintsData, objsCount);
			Utils.InitializeOrResize(ref scenarioData.globalConstraintsData, constraintsCount);

			for (int i = 0; i < objsCount; i++)
			{
				var pair = scenarioParameters.objectives[i];
				// Pairs without an objective are left without data or instances, so their array
				// slots stay null; a pair without a constraint has only its constraint slots null.
				if (!pair.objective) continue;
				
				if (scenarioData.objectivesData[i] == null)
				{
					scenarioData.objectivesData[i] = pair.objective.CreateData();
				}

				if (scenarioData.constraintsData[i] == null && pair.constraint)
				{
					scenarioData.constraintsData[i] = pair.constraint.CreateData();
				}
			}

			for (int i = 0; i < constraintsCount; i++)
			{
				if (scenarioData.globalConstraintsData[i] != null)
				{
					continue;
				}

				scenarioData.globalConstraintsData[i] = scenarioParameters.constraints[i].CreateData();
			}
		}

		/// <summary>
		/// Instantiates copies of the assets so per-run state lives on the copies, not on the
		/// shared assets. Each copy is then given its matching data slot from scenarioData.
		/// </summary>
		private void InstantiateElements()
		{
			var objsCount = scenarioParameters.objectives.Length;
			var constraintsCount = scenarioParameters.constraints.Length;
			
			for (int i = 0; i < objsCount; i++)
			{
				var pair = scenarioParameters.objectives[i];
				if (!pair.objective) continue;

				objectiveInstances[i] = Instantiate(pair.objective);
				constraintInstances[i] = pair.constraint ? Instantiate(pair.constraint) : null;

				objectiveInstances[i].SetData(scenarioData.objectivesData[i]);
				constraintInstances[i]?.SetData(scenarioData.constraintsData[i]);
			}

			for (int i = 0; i < constraintsCount; i++)
			{
				globalConstraintInstances[i] = Instantiate(scenarioParameters.constraints[i]);
				globalConstraintInstances[i].SetData(scenarioData.globalConstraintsData[i]);
			}
		}

		/// <summary>
		/// Only objectives whose bool logic is Normal count. In win-one mode one completed normal
		/// objective wins. Otherwise every normal objective must be completed, so a scenario with
		/// no normal objectives completes at its first check.
		/// </summary>
		private void CheckHasScenarioCompleted()
		{
			var normalRequirementMet = false;
			if (scenarioParameters.winOneMode)
			{
				for (var i = 0; i < objectiveInstances.Length; i++)
				{
					var objective = objectiveInstances[i];
					if (!objective.IsNormal) continue;

					var completed = completedObjectives[i];
					if (!completed.objective) continue;

					normalRequirementMet = true;
					break;
				}
			}
			else
			{
				for (var i = 0; i < objectiveInstances.Length; i++)
				{
					var objective = objectiveInstances[i];
					if (!objective.IsNormal) continue;

					var completed = completedObjectives[i];
					if (!completed.objective)
					{
						return;
					}
				}

				normalRequirementMet = true;
			}

			if (normalRequirementMet)
			{
				OnScenarioComplete();
			}
		}

		/// <summary>
		/// Records the objective and constraint assets, today's date and the summed score; for
		/// example, 100 from the objective plus 20 from its constraint stores 120. It does not
		/// check for a win itself, so the callers in this class run CheckHasScenarioCompleted
		/// afterwards.
		/// </summary>
		public void CompleteObjective(int index)
		{
			if (!isScenarioActive) return;

			if (completedObjectives.Length != scenarioParameters.objectives.Length)
			{
				Array.Resize(ref completedObjectives, scenarioParameters.objectives.Length);
			}

			var pair = scenarioParameters.objectives[index];
			completedObjectives[index] = new CompletedObjective
			{
				objective = pair.objective,
				constraint = pair.constraint,
				score = objectiveInstances[index].CalculateScore() + (constraintInstances[index] ? constraintInstances[index].CalculateScore() : 0),
				completedOn = TimeManager.instance.today
			};
		}

		/// <summary>
		/// Triggers each configured event as permanent and forced in the local player's world
		/// events.
		/// </summary>
		private void ApplyPermanentEvents()
		{
			foreach(var e in scenario.scenarioParameters.permanentEvents)
			{
				var creationParams = WorldEventCreationParams.GetFromPool();
				creationParams.settings = e.settings;
				creationParams.permanent = true;
				creationParams.forceEvent = true;

				WorldEventManager.instance.TriggerStaticEvent(e.data, Player.localPlayer.worldEvents, creationParams);
			}
		}

		public void ClearScenario()
		{
			hasScenario = false;
			scenarioData = null;
			scenario = null;
			completedObjectives = null;
			
			ClearScenarioData();
		}

		/// <summary>
		/// Leaves empty arrays rather than null, so the loops over instances and GetFinalScore
		/// simply find nothing.
		/// </summary>
		private void ClearScenarioData()
		{
			
			objectiveInstances?.DestroyAll();
			constraintInstances?.DestroyAll();
			globalConstraintInstances?.DestroyAll();

			objectiveInstances = new ScenarioObjective[0];
			constraintInstances = new ScenarioConstraint[0];
			globalConstraintInstances = new ScenarioConstraint[0];
			
			recipeUserTracker.Clear();
		}

		/// <summary>
		/// Does nothing without startup parameters. Otherwise it returns to the main menu and
		/// starts a new game from the same world source.
		/// </summary>
		public void RegenerateScenarioMap()
		{
			if (worldStartupParameters == null) return;
			MainMenu.instance.ReturnToMainMenuImmediately(mainMenu =>
			{
				mainMenu.StartCoroutine(StartScenarioGeneration(mainMenu, worldStartupParameters));
			});
		}

		/// <summary>
		/// Waits one frame, then stages the world source and starts the game.
		/// </summary>
		private IEnumerator StartScenarioGeneration(MainMenu mainMenu, WorldStartupParameters startupParameters)
		{
			yield return null;
			WorldStartupParameters.Stage(startupParameters.worldSource);
			mainMenu.StartGame();
		}
		
		/// <summary>
		/// The recipe user tracker follows building changes only while the scenario is active.
		/// </summary>
		private void OnBuildingDestroyed(Building building)
		{
			if (!isScenarioActive) return;
			recipeUserTracker.RemoveBuilding(building);
		}
		
		private void OnBuildingRegistered(Building building)
		{
			if (!isScenarioActive) return;
			recipeUserTracker.AddBuilding(building);
		}

		/// <summary>
		/// Adds the scores recorded at completion, where default entries add 0, to the current
		/// scores of the global constraint instances.
		/// </summary>
		public int GetFinalScore()
		{
			int total = 0;
			foreach (var completed in completedObjectives)
			{
				total += completed.score;
			}

			foreach (var constraint in globalConstraintInstances)
			{
				total += constraint.CalculateScore();
			}

			return total;
		}

		/// <summary>
		/// Out-of-range indexes report false. Otherwise the result is Unity's object test on the
		/// stored objective.
		/// </summary>
		public bool IsCompleted(int index)
		{
			if (index < 0 || index >= completedObjectives.Length) return false;
			return completedObjectives[index].objective;
		}

		/// <summary>
		/// Out-of-range indexes return GameDate.MIN_DATE.
		/// </summary>
		public GameDate GetCompletionTime(int index)
		{
			if (index < 0 || index >= completedObjectives.Length) return GameDate.MIN_DATE;
			return completedObjectives[index].completedOn;
		}

		public float GetProgress(int index)
		{
			return objectiveInstances[index].GetProgress();
		}

		/// <summary>
		/// Returns 0 when the objective's pair has no constraint.
		/// </summary>
		public float GetConstraintProgress(int index)
		{
			return constraintInstances[index] ? constraintInstances[index].GetProgress() : 0;
		}

		public string GetObjectiveDescription(int index)
		{
			return objectiveInstances[index].GetDescription();
		}

		public ScenarioWorldEvent GetPermanentEvent(int index)
		{
			return scenarioParameters.permanentEvents[index];
		}

		public string GetObjectiveStatus(int index)
		{
			return objectiveInstances[index].GetStatus();
		}

		public string GetConstraintStatus(int index)
		{
			return constraintInstances[index] ? constraintInstances[index].GetStatus() : string.Empty;
		}

		public SVGImporter.SVGAsset GetIcon(int index)
		{
			return objectiveInstances[index].GetIcon();
		}

		public ScenarioCategory GetObjectiveCategory(int index)
		{
			return objectiveInstances[index].category;
		}

		public bool IsObjectiveOptional(int index)
		{
			return objectiveInstances[index].IsOptional;
		}

		/// <summary>
		/// Both counts are zero when no scenario is set.
		/// </summary>
		public int ObjectivesCount => scenarioParameters?.objectives.Length ?? 0;
		public int PermanentEventCount => scenarioParameters?.permanentEvents.Length ?? 0;
		
		/// <summary>
		/// Stores the objective and constraint assets rather than their runtime copies, with the
		/// score fixed at the moment of completion.
		/// </summary>
		[Serializable, SavegameSpecialSerialized]
		struct CompletedObjective
		{
			[SavegameSerialized]
			public ScenarioObjective objective;
			[SavegameSerialized]
			public ScenarioConstraint constraint;
			[SavegameSerialized]
			public int score;
			[SavegameSerialized]
			public GameDate completedOn;
		}

		/// <summary>
		/// Demolition is allowed when there is no scenario, when the scenario permits demolishing,
		/// or while editing.
		/// </summary>
		public bool Validate()
		{
			return !hasScenario || scenarioParameters.demolishing || isEditing;
		}

		/// <summary>
		/// A building is blocked if it is listed as restricted, carries any restricted tag, or
		/// falls in any restricted category. A null category list blocks nothing, because the
		/// comparison is against != false.
		/// </summary>
		public bool CanBuild(Building building)
		{
			return !hasScenario ||
			       (!restrictedBuildings.Contains(building)
			        && !building.HasAnyTag(scenarioParameters.restrictedTags)
			        && scenarioParameters.restrictedBuildingCategories?.All(c => !building.category.IsInCategory(c)) != false
			       );
		}

		/// <summary>
		/// Takes effect only while editing, and then reports a speed level of -1.
		/// </summary>
		public bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel)
		{
			speedLevel = -1;
			return isEditing;
		}
	}
}
