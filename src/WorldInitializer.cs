/*
 * Sets up the game scene on Awake from the staged WorldStartupParameters, either generating a new
 * world or loading a savegame. Each path configures the relevant managers, sets the world's size
 * and savegame flag, and calls World.PrepareWorld before generateAction is assigned. The
 * enumerator array that generateAction produces is then run in order, either by the loading screen
 * or, when none exists, by a coroutine. If no parameters were staged or the source type is
 * unknown, Awake logs an error and starts nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata
{
	public class WorldInitializer : MonoBehaviour
	{
		[Header("Debugging")]
		public bool debugParameters = false;
		public bool debugLoadSavegame;
		public string debugLoadSavegamePath;
		public GameObject debugComposition; //Won't be used if procedural generation isn't used
		public Tutorial debugTutorial; // Only base debugTutorial if debug
        public ScenarioDefinition debugScenarioDef;
        public WorldParameters debugWorldParameters;
        public DifficultyParameters debugDifficultyParameters;

        public WorldStartupParameters worldStartupParameters;

		/// <summary>
		/// A factory, so the enumerators are created only after all manager setup in Awake is done.
		/// It yields three enumerators on the generate path and two on the load path.
		/// </summary>
		private Func<IEnumerator<WorldLoadState>[]> generateAction;

		public void Awake()
		{
			debugParameters = false;

			// Editor debugging stuff
			if (debugParameters || WorldStartupParameters.IsStaged())
			{
				if (debugParameters && !WorldStartupParameters.IsStaged())
				{
					// No debugging if loading savegame
					if (debugLoadSavegame)
						WorldStartupParameters.Stage(new WorldStartupParameters.WorldSourceLoad(debugLoadSavegamePath));
					else
					{
                        var userSpec = new WGUserSpecification(debugComposition,
                            new Dictionary<WGUserSpecification.BehaviourFieldIdentifier, object>());

                        var worldParameters = debugWorldParameters;
                        var difficultyParameters = debugDifficultyParameters;
                        if (debugScenarioDef)
                        {
                            // override worldparameters, and difficulty params whereever applicable
                            worldParameters = debugScenarioDef.worldParameters;
                            difficultyParameters = debugScenarioDef.difficultyParameters;
                        }
                        else
                        {
                            worldParameters.tutorialEnabled = debugTutorial;
                            worldParameters.tutorial = debugTutorial;
                        }

                        var genSource = new WorldStartupParameters.WorldSourceGenerate(worldParameters,
                            difficultyParameters, userSpec, new List<KeyValuePair<string, int>>());
                        genSource.scenario = debugScenarioDef;
                        WorldStartupParameters.Stage(genSource);
					}
				}

				// Retrieve parameters
				worldStartupParameters = WorldStartupParameters.Retrieve();

				// Assign these before the generate or load methods are called so they have access to the scenario and the world params
				ManagerBehaviour<ScenarioManager>.instance.worldStartupParameters = worldStartupParameters;

				// Initialize world for creation/loading
				if (worldStartupParameters.worldSource is WorldStartupParameters.WorldSourceGenerate)
				{
					// Calls State.Create and HumanPlayer.Create with -1, then copies the world,
					// difficulty and option parameters into GameParametersManager.
					var generate = worldStartupParameters.worldSource as WorldStartupParameters.WorldSourceGenerate;

					
					State.Create(-1);
					HumanPlayer.Create(-1);

					// Set the game parameters
					ManagerBehaviour<GameParametersManager>.instance.world = generate.worldParameters;
					ManagerBehaviour<GameParametersManager>.instance.difficulty = generate.difficultyParameters;
					ManagerBehaviour<GameParametersManager>.instance.optionSelections = generate.optionSelections;

                    // Only new worlds are stamped with the current build here; the load path does
                    // not set creationSavegameBuild.
                    World.instance.creationSavegameBuild = GameVersion.Get().buildWithAppendedText;

					// Must be assigned before PrepareWorld, which copies size into the static grid
					// fields and builds the direction tables from it.
					World.instance.size = generate.worldParameters.size;
					World.instance.isLoadedFromSavegame = false;
					World.instance.PrepareWorld();
                    ManagerBehaviour<TutorialManager>.instance.isTutorialActive = generate.worldParameters.tutorialEnabled;
                    ManagerBehaviour<TutorialManager>.instance.tutorial = generate.worldParameters.tutorial;
                    ManagerBehaviour<ScenarioManager>.instance.SetScenario(generate.scenario);

                    ManagerBehaviour<ScenarioManager>.instance.isEditing = generate.scenarioEditorEnabled;
                    ManagerBehaviour<TechTreeManager>.instance.isEnabled = generate.worldParameters.techTree;
					// If AchievementManager has no instance, the achievement flag is left
					// untouched and only a warning is logged.
					if (AchievementManager.instance)
						AchievementManager.instance.achievementsEnabled = generate.worldParameters.enableAchievements;
					else
						Debug.LogWarning(string.Format("{0} null during WG.", typeof(AchievementManager)));
                    // Permit management is on only when regions are enabled and the difficulty
                    // does not grant all permits.
                    ManagerBehaviour<PermitManager>.instance.permitManagementEnabled = generate.worldParameters.regions && !generate.difficultyParameters.grantAllPermits;

					// The composition is instantiated only when the factory is invoked. The steps
					// then run generation, mesh building and final initialization in that order.
					generateAction = () =>
						new[]
						{
							World.instance.Generate(generate.userSpecification.InstantiateParameterizedComposition(), generate.worldParameters.seed),
							World.instance.GenerateMeshes(),
							World.instance.FinishInitialization()
						};
				}
				else if (worldStartupParameters.worldSource is WorldStartupParameters.WorldSourceLoad)
				{
					var loadFile = worldStartupParameters.worldSource as WorldStartupParameters.WorldSourceLoad;
					// Reads the whole file synchronously, and SavegameUpdaterSystem updates the
					// deserialized savegame before its world data is used. The same updater is
					// passed to FinishInitialization, which calls its OnWorldReady.
					var savegame = Savegame.Deserialize(File.ReadAllBytes(loadFile.fileName));
					var updaterLocator = new ReflectionBasedSavegameUpdaterLocator();
					var updater = new SavegameUpdaterSystem(updaterLocator);
					updater.UpdateSavegame(savegame);
					var worldData = savegame.worldData;
					var w = World.instance;
					w.isLoadedFromSavegame = true;
					w.size = worldData.sizeX;
					w.size = worldData.sizeY;
					w.PrepareWorld();

					// Generate is not called on this path: LoadSavegame restores the terrain from
					// the save and builds the meshes itself.
					generateAction = () =>
						new[]
						{
							LoadSavegame(w, worldData, savegame),
							World.instance.FinishInitialization(updater)
						};
				}
				else
				{
					// Any other source type stops setup here, before loading begins.
					Debug.LogError(string.Format("Unknown world source, \"{0}\".", worldStartupParameters.worldSource.GetType().FullName));
					return;
				}
			}
			else
			{
				Debug.LogError("World.Start called but GameSceneStartupParameters was never staged.");
				return;
			}

			//Call generateAction for loading
			if (generateAction == null)
			{
				Debug.LogError("World generation action is null!");
				return;
			}

			var enums = generateAction();

			if (WorldLoadingScreen.instance != null)
				WorldLoadingScreen.instance.StartLoading(enums);
			else
				StartCoroutine(LoadWithoutLoadingScreenRoutine(enums));
		}

		/// <summary>
		/// Restores terrain arrays, the random state and world parameters, spawns saved resource
		/// nodes, then rebuilds meshes and loads the remaining state. Progress is mapped into
		/// bands: resources at 0.1, meshes from 0.25 to 0.75, savegame from 0.75 to 1. For example,
		/// a mesh state at 0.5 is reported as 0.5, and a savegame state at 0.5 as 0.875.
		/// </summary>
		private IEnumerator<WorldLoadState> LoadSavegame(World w, SavegameWorldData worldData, Savegame savegame)
		{
			yield return new WorldLoadState(LocalizedTextTable.instance.mapCleanUp, 0f);
			//Set up data from savegame
			w.height.SetHeightData(worldData.height.CopyArray());
			// Each stored byte is cast to a Biome value.
			w.biomes.biomes = Array.ConvertAll(worldData.biomes, byteBiome => (Biome)byteBiome);
			w.water.SetWaterData(worldData.water.CopyArray());
			w.worldName = worldData.worldName;

			// A seeded Random, whose saved internal state is written back through reflection so that
			// the loaded game keeps the same random sequence.
			w.deterministicRandom = new System.Random(0);
			SavegameManager.SetRandomState(w.deterministicRandom, worldData.randomState);

            // necessary to be set here, so we have access to the overrides from the savegame.
            ManagerBehaviour<GameParametersManager>.instance.world = savegame.worldParameters;

			yield return new WorldLoadState(LocalizedTextTable.instance.placingResources, 0.1f);
			//Spawn resource nodes
			foreach (var resourceTypeAndData in worldData.resourceNodes)
			{
				var resourceName = resourceTypeAndData.Key;
				// Entries with a null or empty resource name are skipped. Each remaining name is
				// looked up as a ResourceNode asset, and one node is created per saved data entry.
				if (string.IsNullOrEmpty(resourceName))
					continue;
				var resourceNode = GameData.instance.GetAsset<ResourceNode>(resourceName);

				foreach (var resourceData in resourceTypeAndData.Value)
					ResourceNode.Create(resourceNode, resourceData);

			}

			//Generate meshes
			var meshGenerationEnum = w.GenerateMeshes();
			while (meshGenerationEnum.MoveNext())
				yield return new WorldLoadState(meshGenerationEnum.Current.stateText, 0.25f + (meshGenerationEnum.Current.percentage * 0.5f));
			//Load the savegame
			var savegameEnum = ManagerBehaviour<SavegameManager>.instance.LoadSavegame(savegame);
			// Once the savegame has loaded, every tile is flagged with ALL_NOVISUALS and
			// dispatched at once through UpdateAllTiles.
			while (savegameEnum.MoveNext())
				yield return new WorldLoadState(savegameEnum.Current.stateText, 0.75f + (savegameEnum.Current.percentage * 0.25f));

			//Flag every tile as modified.
			World.instance.UpdateAllTiles(WorldUpdateMask.ALL_NOVISUALS);
		}

		/// <summary>
		/// Runs each enumerator to its end before starting the next, waiting for the end of a frame
		/// after every step; the yielded load states are discarded.
		/// </summary>
		private IEnumerator LoadWithoutLoadingScreenRoutine(IEnumerator<WorldLoadState>[] enums)
		{
			foreach (var enumerator in enums)
				while (enumerator.MoveNext())
					yield return new WaitForEndOfFrame();
		}
	}
}
