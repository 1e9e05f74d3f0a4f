/*
 * Handles scenario editor actions: exporting the current scenario and then offering a restart
 * through a dialog, and regenerating the map through the scenario manager.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[LocalizedType]
	public class ScenarioEditorViewModel : MonoBehaviour
	{
		public ScenarioExporter scenarioExporter;
		public EasyDialog dialog;
		public Localizations localizations;
		public GeneralLocalizations generalLocalizations;
		
		public Stat scenariosCratedStat;

		public void ExportMap()
		{
			ScenarioDefinition scenario = ManagerBehaviour<ScenarioManager>.instance.scenario;
			// Without a scenario the export is abandoned with only an error log, and no stat or
			// dialog follows.
			if (!scenario)
			{
				Debug.LogError("No scenario to export!");
				return;
			}
			
			scenarioExporter.Export(scenario);

			scenariosCratedStat?.SetValue(1f);
			
			// RestartApp is passed to the dialog as its callback, together with the exit and
			// cancel labels.
			dialog.Open(
				localizations.scenarioExported,localizations.reloadGameInfo,
				localizations.exit,generalLocalizations.ui.cancel,RestartApp
				);
		}

		private void RestartApp()
		{
			// Builds the executable path by replacing "_Data" in the data folder path, e.g.
			// "Game_Data" becomes "Game.exe". It launches the new process before quitting the
			// current one.
			string exePath = Application.dataPath.Replace("_Data", ".exe");
			System.Diagnostics.Process.Start(exePath);
			Application.Quit();
		}

		public void RegenerateMap()
		{
			ManagerBehaviour<ScenarioManager>.instance.RegenerateScenarioMap();
		}
		
		[Serializable]
		[LocalizedType]
		public class Localizations
		{
			public string scenarioExported;
			public string reloadGameInfo;
			public string exit;
		}
	}
}
