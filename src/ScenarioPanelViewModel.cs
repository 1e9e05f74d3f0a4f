/*
 * Builds and refreshes view data for the scenario side panel: objectives grouped by category,
 * permanent world events, and a list of scenario properties. Initialization runs once, from Awake
 * or from the late world-ready callback, and only while a scenario is active. It builds events,
 * then objectives, then properties. Day ends and performed game actions set a dirty flag, and
 * while that flag is set Update refreshes the progress, status and color of each row. The tab
 * choice and the minimized state are plain flags for the UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[LocalizedType]
	public class ScenarioPanelViewModel : MonoBehaviour, ILateWorldReadyListener
	{
		[GameDataObjectProperty(typeof(ScenarioCategory))]
		public ScenarioCategory optionalCategory;
		
		public List<ScenarioCategoryUIView> objectiveCategories;
		public List<ScenarioCategoryUIView> eventCategories;
		public ScenarioCategory eventsCategory;

		public bool minimized { get; set; }
		

		[Range (0, 1)]
		public float objectiveCriticalProgress = 0.8f;

		public Colors colors;

		[NonLocalizedField]
		[SerializeField]
		private ScenarioLocalizations scenarioLocalizations;
		
		[NonLocalizedField]
		[SerializeField]
		private GeneralLocalizations generalLocalizations;
		private ScenarioPropertiesViewFactory scenarioPropertiesViewFactory;

		public bool objectivesTab = true;

		/// <summary>
		/// Reads the active scenario's parameters directly on each access.
		/// </summary>
		public bool winOneMode => ManagerBehaviour<ScenarioManager>.instance.scenario.scenarioParameters.winOneMode;
		/// <summary>
		/// Starts true, so the first Update after initialization fills progress, status and color.
		/// </summary>
		private bool objectivesNeedUpdate = true;

		/// <summary>
		/// Reads through the factory, which exists only after Initialize has run.
		/// </summary>
		public List<ScenarioPropertyUIView> properties => scenarioPropertiesViewFactory.properties;
		public bool initialized { get; set; }

		private ScenarioManager scenarioManager => ManagerBehaviour<ScenarioManager>.instance;
		
		[Serializable]
		public class Colors
		{
			public Color ObjectiveNormalColor;
			public Color ObjectiveCompletedColor;
			public Color ObjectiveCriticalColor;
		}

		private void OnEnable()
		{
			ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
			ManagerBehaviour<EventDispatcher>.instance.AddReceiver<GameActionPerformedEvent>(this, this.OnGameActionPerformed);
		}

		private void OnDisable()
		{
			ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
			// RemoveReceiver is called only when the dispatcher instance still passes Unity's bool
			// check.
			if ((bool)ManagerBehaviour<EventDispatcher>.instance)
				ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<GameActionPerformedEvent>(this);
		}

		private void OnDayEnd(GameDate today)
		{
			objectivesNeedUpdate = true;
		}
		
		private void OnGameActionPerformed(GameActionPerformedEvent e)
		{
			objectivesNeedUpdate = true;
		}

		private void RegisterObjectives()
		{
			// Optional objectives all go into optionalCategory, the rest into their own category,
			// and objectives without a category are skipped. Categories keep the order in which
			// they are first met, e.g. objectives 0 (A), 1 (B), 2 (A) give A: [0, 2] and B: [1].
			objectiveCategories = new List<ScenarioCategoryUIView>();
			for (int i = 0; i < scenarioManager.ObjectivesCount; i++)
			{
				bool optional = scenarioManager.IsObjectiveOptional(i);
				ScenarioCategory category = optional 
					? optionalCategory : scenarioManager.GetObjectiveCategory(i);
				if (category == null)
					continue;
				
				ScenarioCategoryUIView categoryView = objectiveCategories.Find(e => e.category == category);
				if (categoryView == null)
				{
					categoryView = new ScenarioCategoryUIView
					{
						name = category.categoryName,
						category = category
					};
					objectiveCategories.Add(categoryView);
				}

				categoryView.elements.Add(new ScenarioComponentEntryUIView
				{
					progress = scenarioManager.GetProgress(i),
					constraintProgress = scenarioManager.GetProgress(i),
					icon = scenarioManager.GetIcon(i),
					completed = false,
					index = i,
					description = scenarioManager.GetObjectiveDescription(i),
				});
			}
		}

		private void RegisterEvents()
		{
			eventCategories = new List<ScenarioCategoryUIView>();
			// The single events category is created only when permanent events exist; it takes its
			// name from eventsCategory and its category field stays null.
			if (scenarioManager.PermanentEventCount > 0)
			{
				var eventCategory = new ScenarioCategoryUIView
				{
					name = eventsCategory.categoryName
				};
				eventCategories.Add(eventCategory);
				for (int i = 0; i < scenarioManager.PermanentEventCount; i++)
				{
					ScenarioWorldEvent ev = scenarioManager.GetPermanentEvent(i);
					eventCategory.elements.Add(new ScenarioComponentEntryUIView
					{
						index = i,
						icon = ev.data.icon,
						description = ev.data.description
					});
				}
			}
		}

		private void Update()
		{
			// Does nothing until RegisterObjectives has run; eventCategories is built in the same
			// Initialize call, so it is present by then.
			if (objectiveCategories == null || !objectivesNeedUpdate)
				return;
			foreach (var category in objectiveCategories)
			{
				foreach (var view in category.elements)
				{
					UpdateObjectiveView(view);
				}
			}

			foreach (var category in eventCategories)
			{
				foreach (var view in category.elements)
				{
					UpdateEventView(view);
				}
			}
		}

		private void UpdateObjectiveView(ScenarioComponentEntryUIView view)
		{
			// Completion is read before the guard, so it stays current even when the rest of the
			// refresh is skipped.
			view.completed = scenarioManager.IsCompleted(view.index);
			// Guards against indices left over from a scenario with more objectives, and against a finished scenario, whose
			// objectives and constraints are gone.
			if(view.index >= scenarioManager.ObjectivesCount || !scenarioManager.isScenarioActive)
				return;

			view.progress = scenarioManager.GetProgress(view.index);
			view.constraintProgress = scenarioManager.GetConstraintProgress(view.index);
			view.status = scenarioManager.GetObjectiveStatus(view.index);
			view.constraintStatus = scenarioManager.GetConstraintStatus(view.index);
			// Completion takes priority; otherwise a constraint progress at or above
			// objectiveCriticalProgress (default 0.8) gives the critical color, e.g. 0.85 is
			// critical and 0.5 is normal.
			view.color = view.completed 
				? colors.ObjectiveCompletedColor : (view.constraintProgress >= objectiveCriticalProgress ? colors.ObjectiveCriticalColor : colors.ObjectiveNormalColor);
		}

		private void UpdateEventView(ScenarioComponentEntryUIView entry)
		{
			// Permanent events always show full progress, with the event name as their status and
			// no constraint text.
			entry.progress = 1.0f;
			var ev = scenarioManager.GetPermanentEvent(entry.index);
			entry.status = ev.data.eventName;
			entry.constraintStatus = string.Empty;
		}

		private void Initialize()
		{
			if (initialized)
				return;

			scenarioPropertiesViewFactory = new ScenarioPropertiesViewFactory(scenarioLocalizations,generalLocalizations);
			
			// The initialized flag turns later calls from Awake and OnLateWorldBecameReady into
			// no-ops.
			initialized = true;

			// The factory created above must exist before RegisterProperties; events and
			// objectives are rebuilt as new lists.
			RegisterEvents();
			RegisterObjectives();
			scenarioPropertiesViewFactory.RegisterProperties(scenarioManager.scenario);
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (ManagerBehaviour<ScenarioManager>.instance.isScenarioActive)
				Initialize();
		}

		private void Awake()
		{
			if (ManagerBehaviour<ScenarioManager>.instance.isScenarioActive)
				Initialize();
		}

		public void OpenObjectivesTab()
		{
			objectivesTab = true;
		}

		public void OpenPropertiesTab()
		{
			objectivesTab = false;
		}

		public void ToggleMinimized()
		{
			minimized = !minimized;
		}
	}
}
