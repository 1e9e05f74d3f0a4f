/*
 * Builds the scenario end screen once the scenario completes or fails. It opens the full-screen
 * panel and groups each objective under its category with progress, status and completion time. It
 * also serves the panel's buttons: return to the main menu, keep playing, share a message on
 * Twitter, or open Discord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata.ScenarioEndPanel
{
	[LocalizedType]
	public class ScenarioEndUIViewModel : MonoBehaviour, IWorldReadyListener
	{
		[Serializable]
		[LocalizedType]
		public class Localizations
		{
			public string doneIn;

			public string notCompleted;
		}

		[NonLocalizedField]
		public Localizations localizations;

		[NonLocalizedField]
		public GeneralLocalizations generalLocalizations;

		public string twitterMessage;

		[SerializeField]
		[NonLocalizedField]
		private string twitterUrlFormat;

		[SerializeField]
		[NonLocalizedField]
		private string discordUrl;

		public GameObject scenarioPanel;

		public List<ScenarioCategoryUIView> objectiveCategories = new List<ScenarioCategoryUIView>();

		public bool completedScenario => ManagerBehaviour<ScenarioManager>.instance.hasScenarioCompleted;

		public bool failedScenario => ManagerBehaviour<ScenarioManager>.instance.hasScenarioFailed;

		public int score => ManagerBehaviour<ScenarioManager>.instance.GetFinalScore();

		public string scenarioName => ManagerBehaviour<ScenarioManager>.instance.scenario.scenarioParameters.scenarioName;

		/// <summary>
		/// Today's day count is turned into a period from zero and formatted with ", " between
		/// parts.
		/// </summary>
		public string gameTime => default(GamePeriod).AddDays(ManagerBehaviour<TimeManager>.instance.today.CountDays()).ToString(generalLocalizations, ", ");

		public bool cheated => ManagerBehaviour<ScenarioManager>.instance.usedCheats;

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			ManagerBehaviour<ScenarioManager>.instance.OnScenarioFailEvent += Activate;
			ManagerBehaviour<ScenarioManager>.instance.OnScenarioCompleteEvent += Activate;
		}

		public void Activate()
		{
			ManagerBehaviour<FullscreenPanelManager>.instance.OpenPanel("ScenarioEnd");
			ScenarioManager instance = ManagerBehaviour<ScenarioManager>.instance;
			// Cleared so that opening the panel again does not duplicate categories.
			objectiveCategories.Clear();
			for (int i = 0; i < instance.ObjectivesCount; i++)
			{
				ScenarioCategory category = instance.GetObjectiveCategory(i);
				// Existing views are reused, so objectives that share a category collect in one
				// view's element list.
				ScenarioCategoryUIView scenarioCategoryUIView = objectiveCategories.FirstOrDefault((ScenarioCategoryUIView c) => c.category == category);
				if (scenarioCategoryUIView == null)
				{
					scenarioCategoryUIView = new ScenarioCategoryUIView
					{
						category = category,
						name = category.categoryName
					};
					objectiveCategories.Add(scenarioCategoryUIView);
				}
				bool completed = instance.IsCompleted(i);
				string arg = new GamePeriod(instance.GetCompletionTime(i)).ToString(generalLocalizations, ", ");
				scenarioCategoryUIView.elements.Add(new ScenarioComponentEntryUIView
				{
					completed = completed,
					constraintProgress = instance.GetConstraintProgress(i),
					progress = instance.GetProgress(i),
					status = instance.GetObjectiveStatus(i),
					constraintStatus = (completed ? string.Format(localizations.doneIn, arg) : localizations.notCompleted),
					icon = instance.GetIcon(i),
					description = instance.GetObjectiveDescription(i)
				});
			}
		}

		public void ReturnToMainMenu()
		{
			ManagerBehaviour<MainMenu>.instance.ReturnToMainMenuImmediately(null);
		}

		public void KeepPlaying()
		{
			ManagerBehaviour<FullscreenPanelManager>.instance.ClosePanel();
			// Closes the panel and hides the scenario panel so play can go on.
			scenarioPanel.SetActive(value: false);
		}

		public void ToTwitter()
		{
			string uri;
			try
			{
				// The message is filled with the scenario name and game time, URL-escaped, and
				// placed in the URL format. If formatting throws, the raw URL format string is
				// used instead.
				uri = string.Format(twitterUrlFormat, WWW.EscapeURL(string.Format(twitterMessage, scenarioName, gameTime)));
			}
			catch
			{
				uri = twitterUrlFormat;
			}
			// Nothing opens when the resulting URL is empty.
			if (!string.IsNullOrEmpty(uri))
			{
				Application.OpenURL(uri);
			}
		}

		public void ToDiscord()
		{
			if (!string.IsNullOrEmpty(discordUrl))
			{
				Application.OpenURL(discordUrl);
			}
		}
	}
}
