/*
 * Starts a new game from the new-game screen. It checks the chosen heightmap, turns the world and
 * difficulty panels' values into parameter objects, adjusts them for the selected mode and hands
 * them to the main menu. The heightmap choice decides both the world composition and whether
 * heightmap field overrides are passed on. PrepareGame is called before StartGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class DifficultyScreenViewModel : MonoBehaviour
	{
		/// <summary>
		/// Screen-local mode that selects the per-mode rules in Play.
		/// </summary>
		public enum GameMode
		{
			CAREER,
			FREEPLAY,
			SCENARIO,
			SCENARIO_CREATE
		}

		public GeneralLocalizations localizations;
		public EasyDialog         dialog;

		public GameMode gameMode;

		HeightmapImporter heightmapImporter = new HeightmapImporter();

		public GameObject heightmapComposition;

		public GameObject standardComposition;

		public WorldOptionsUI worldOptions;

		public DifficultyOptionsUI difficultyOptions;

		public void Play()
		{
			// A failed check logs the reason, opens a dialog with it and starts nothing.
			if (!Validate(out var error))
			{
				Debug.LogError($"Could not start game because: {error}");
				dialog.Open(localizations.ui.couldNotStartGame, error, localizations.ui.ok, null, null);
				return;
			}

			// SyncUIToLogic is called on each panel before its properties are read.
			worldOptions.SyncUIToLogic();
			// The seed comes from Environment.TickCount, so each start gets a different world, and
			// freeplay always gets zero AI.
			var worldParameters = new WorldParameters
			{
				composition = GetWorldComposition(),
				enableStaticBatching = worldOptions.staticBatching,
				lane = worldOptions.roadOrientation,
				regionSize = worldOptions.regionSize,
				seed = Environment.TickCount,
				size = worldOptions.mapSize,
				// freeplay has no AI
				aiCount = gameMode != GameMode.FREEPLAY ? worldOptions.aiNumber : 0,
				settlementNames = worldOptions.settlementNames
			};
			difficultyOptions.SyncUIToLogic();
			// Pollution intensity is scaled by the world panel's map-size factor.
			var difficultyParameters = new DifficultyParameters
			{
				dispatch = difficultyOptions.dispatch,
				eventChanceModifier = difficultyOptions.eventDifficulty.chanceModifier,
				eventDifficulty = difficultyOptions.eventDifficulty.effect,
				infiniteResources = difficultyOptions.infiniteResources,
				pollutionFalloff = difficultyOptions.pollutionIntensity.falloff,
				pollutionIntensity = difficultyOptions.pollutionIntensity.intensity * worldOptions.mapSizePollutionIntensity,
				prices = difficultyOptions.prices,
				resourceDifficultyIndex = difficultyOptions.resourceFrequency,
				scoreModifier = difficultyOptions.ComputeScoreModifier(),
				showHelpButtons = true,
				spawnHelp = true,
				terraforming = difficultyOptions.terraforming,
				traffic = difficultyOptions.traffic,
				upkeep = difficultyOptions.upkeep,
    			easyChains = difficultyOptions.easyChains
            };
            // Career turns on achievements, end game, regions and the tech tree, and it is the
            // only mode given a starting loan. Freeplay gets infinite money, and scenario modes
            // get neither.
            switch (gameMode)
			{
				case GameMode.CAREER:
					worldParameters.enableAchievements = true;
					worldParameters.endGame = true;
					worldParameters.regions = true;
					worldParameters.techTree = true;
					difficultyParameters.loan = difficultyOptions.startingLoan;
					break;
				case GameMode.FREEPLAY:
					difficultyParameters.infiniteMoney = true;
					break;
			}

			// Analytics is reported only when a manager instance exists.
			if (ManagerBehaviour<AnalyticsManager>.instance)
				ManagerBehaviour<AnalyticsManager>.instance.StartingNewGame(gameMode, difficultyOptions.currentPreset, worldParameters.size, worldParameters.regionSize);

			// World selections come before difficulty selections.
			var optionSelections =
				worldOptions.GetOptionSelections()
				            .Concat(difficultyOptions.GetOptionSelections())
				            .ToList();

			var heightmapBehaviour = WGBehaviour.GetBehaviour<WGImportHeightMap>(worldParameters.composition);
			var fieldValues =
				new Dictionary<WGUserSpecification.BehaviourFieldIdentifier, object>();

			// Only a composition with a heightmap import behaviour receives the heightmap name and
			// water level, keyed by that behaviour's type and field name.
			if (heightmapBehaviour)
			{
				var type = heightmapBehaviour.GetType();
				fieldValues.Add(new WGUserSpecification.BehaviourFieldIdentifier(type, "heightTextureName"),
				                worldOptions.heightmap);
				fieldValues.Add(new WGUserSpecification.BehaviourFieldIdentifier(type, "waterLevel"),
				                worldOptions.waterLevel);
			}
			ManagerBehaviour<MainMenu>.instance.PrepareGame(worldParameters, difficultyParameters,
			                                                new WGUserSpecification(GetWorldComposition(), fieldValues), optionSelections);

			// StartGame runs after PrepareGame has received all parameters.
			ManagerBehaviour<MainMenu>.instance.StartGame();
		}

		/// <summary>
		/// An empty heightmap name passes. Otherwise the file must load into a temporary texture,
		/// which is destroyed on both paths.
		/// </summary>
		bool Validate(out string error)
		{
			if (!string.IsNullOrEmpty(worldOptions.heightmap))
			{
				var texture = new Texture2D(0, 0);
				if (!heightmapImporter.LoadTexture(worldOptions.heightmap, texture, false))
				{
					Destroy(texture);
					error = localizations.ui.invalidHeightmap;
					return false;
				}

				Destroy(texture);
			}

			error = string.Empty;
			return true;
		}

		GameObject GetWorldComposition()
		{
			// A heightmap name selects the heightmap composition; otherwise the standard one is
			// used.
			if (!string.IsNullOrEmpty(worldOptions.heightmap))
				return heightmapComposition;
			return standardComposition;
		}
	}
}
