/*
 * Drives world events for the local player and the AI players once the world is ready. It loads
 * static and dynamic event data, builds the creator's filter cache at the current event difficulty
 * and collects each actor's event agent; on a loaded save it re-applies their active static
 * events. At each day start it ends finished events and may trigger a random one. At each month
 * end it applies the monthly effects of active events. OnDestroy removes the time manager
 * subscriptions made when the world became ready.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Serialization;


namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class WorldEventManager: ManagerBehaviour<WorldEventManager>, ILateWorldReadyListener
	{
		#region SpawnChanceModifiers

		[System.Serializable]
		public struct SpawnChanceModifier
		{
			#region Fields

			public RangedInt yearRange;
			public float multiplier;

			#endregion

			#region API

			/// <summary>
			/// Inclusive at both end years.
			/// </summary>
			public bool IsModifierForDate(GameDate date) => yearRange.IsInRangeInclusive(date.Year);

			#endregion
		}

		#endregion

		#region Types

		/// <summary>
		/// Percent chance per day that an event is triggered, before the difficulty and year
		/// scaling.
		/// </summary>
		[SerializeField]
		[Range(0f, 100f)]
		float _dailyEventChance = 10f;		//In percents - from 0% to 100%
		/// <summary>
		/// Share of triggered events that are dynamic, the rest being static; e.g. 25 makes one in
		/// four dynamic.
		/// </summary>
		[Range(0f, 100f)]
		[FormerlySerializedAs("dynamicEventChance")]
		public float chanceDailyEventWillBeDynamic = 25f;	//In percents - from 0% to 100%

		/// <summary>
		/// The first entry whose year range covers today wins, so the order matters when ranges
		/// overlap.
		/// </summary>
		public List<SpawnChanceModifier> spawnChanceModifiers;
		#endregion

		#region Fields

		private readonly List<IWorldEventAgent> _worldEventAgents = new List<IWorldEventAgent>();

		/// <summary>
		/// The triggers are created here so they exist before OnLateWorldBecameReady loads their
		/// data.
		/// </summary>
		public WorldEventManager()
		{
			_staticEvents = new StaticWorldEventsTrigger();
			_dynamicEvents = new DynamicWorldEventsTrigger();
		}

		private StaticWorldEventsTrigger _staticEvents;
		private DynamicWorldEventsTrigger _dynamicEvents;

		#endregion

		#region API

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			_staticEvents.InitializeEvents();
			_dynamicEvents.InitializeEvents();

			// Must follow InitializeEvents, which fills the eventData arrays passed here.
			WorldEventCreator.InitializeFilterCache(_staticEvents.eventData
				, _dynamicEvents.eventData
				, ManagerBehaviour<GameParametersManager>.instance.difficulty.eventDifficulty);

			//Every Player and Ai will be walking on evetns along
			_worldEventAgents.Add(Player.localPlayer.Get<IWorldEventAgent>());

			foreach (var actor in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
			{
				_worldEventAgents.Add(actor.Get<IWorldEventAgent>());
			}

			if (isLoadedFromSavegame)
			{
				foreach (var actor in _worldEventAgents)
				{
					UnityEngine.Debug.Log(
						String.Format("Re-applying world events for actor {0}.", actor.actor));

					//WorldEventAgent should be already initialized - let's start applying effects for each save-file deserialized event 
					foreach (var e in actor.GetActiveStaticEvents())
					{
						actor.ApplyEventEffect(e, true);
					}
				}
			}

			// Subscribed last, so no day or month handler runs before the agents are collected.
			ManagerBehaviour<TimeManager>.instance.onDayStart += OnDayStart;
			ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
		}

		public void TriggerRandomEvent(GameDate gameDate)
		{
			// Random.value lies in [0,1], so it is scaled by 100 to compare against the
			// percentage.
			if (UnityEngine.Random.value*100 < chanceDailyEventWillBeDynamic)
			{
				TriggerRandomDynamicEvent(gameDate);
			}
			else
			{
				TriggerRandomStaticEvent(gameDate);
			}
		}

		public void TriggerRandomStaticEvent(GameDate gameDate)
		{
			_staticEvents.TriggerRandomEvent(gameDate);
		}

		public void TriggerRandomDynamicEvent(GameDate gameDate)
		{
			_dynamicEvents.TriggerRandomEvent(gameDate);
		}

		public void TriggerStaticEvent(string eventName, IWorldEventAgent agent)
		{
			_staticEvents.TriggerEvent(eventName, agent);
		}

		public void TriggerStaticEvent(
			string eventName,
			IWorldEventAgent agent,
			WorldEventCreationParams parameters)
		{
			_staticEvents.TriggerEvent(eventName, agent, parameters);
		}

		public void TriggerStaticEvent(StaticWorldEventData data, IWorldEventAgent agent)
		{
			_staticEvents.TriggerEvent(data, agent);
		}

		public void TriggerStaticEvent(
			StaticWorldEventData data,
			IWorldEventAgent agent,
			WorldEventCreationParams parameters)
		{
			_staticEvents.TriggerEvent(data, agent, parameters);
		}

		public void TriggerDynamicEvent(string eventName, IWorldEventAgent agent)
		{
			_dynamicEvents.TriggerEvent(eventName, agent);
		}

		#endregion

		#region Private

		/// <summary>
		/// An exception while ending events is logged and swallowed, so the daily spawn roll still
		/// happens.
		/// </summary>
		private void OnDayStart(GameDate currentDate)
		{
			try
			{
				UpdateEvents();
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogError("Exception while updating events on day start!");
				UnityEngine.Debug.LogException(ex);
			}

			// E.g. a daily chance of 10, a difficulty modifier of 1.5 and a year multiplier of 2
			// give 0.01 * 10 * 3 = 0.3, a 30% daily chance.
			var realChance = ManagerBehaviour<GameParametersManager>.instance.difficulty.eventChanceModifier *
				GetSpawnChanceModifierForToday();

			//Event's chance
			var spawnChance = 0.01f * this._dailyEventChance * realChance;
			
			if (UnityEngine.Random.value < spawnChance)
			{
				TriggerRandomEvent(currentDate);
			}
		}

		/// <summary>
		/// Returns 1 when no modifier covers the current year.
		/// </summary>
		private float GetSpawnChanceModifierForToday()
		{
			var today = ManagerBehaviour<TimeManager>.instance.today;

			foreach (var modifier in spawnChanceModifiers)
			{
				if (modifier.IsModifierForDate(today))
				{
					return modifier.multiplier;
				}
			}

			return 1f;
		}

		/// <summary>
		/// Applies only effects marked Monthly, for every active static event of every agent.
		/// </summary>
		private void OnMonthEnd(GameDate currentDate)
		{
			foreach (var actor in _worldEventAgents)
			{
				foreach (var ev in actor.GetActiveStaticEvents())
				{
					foreach (var effect in ev.effects)
					{
						if (effect.data.whenToApply == WorldEventEffectApplyOption.Monthly)
						{
							actor.ApplyMonthlyEffect(ev, effect);
						}
					}
				}
			}
		}

		private void UpdateEvents()
		{
			foreach (var actor in _worldEventAgents)
			{
				// Each agent ends the events whose IsEventEnded reports true.
				actor.EndAllWithCondition(e => e.IsEventEnded());
			}
		}

		#endregion

		#region Context menu functions

		[ContextMenu("End all")]
		void EndAll()
		{
			foreach (var actor in _worldEventAgents)
			{
				// Loops over a copy, so the agent's own collection can change while events are
				// ended.
				foreach (var ev in new List<StaticWorldEvent>(actor.GetActiveStaticEvents()))
				{
					actor.EndEvent(ev);
				}
			}
		}

		[ContextMenu("End all", true)]
		private bool ValidateEndAll()
		{
			// Enables the End all menu entry only in play mode.
			return Application.isPlaying;
		}

		#endregion

		#region MonoBehaviour

		public override void OnDestroy()
		{
			// Skips unsubscribing when no time manager instance is available.
			if (TimeManager.instance)
			{
				TimeManager.instance.onMonthEnd -= OnMonthEnd;
				TimeManager.instance.onDayStart -= OnDayStart;
			}

			base.OnDestroy();
		}

		#endregion
	}
}
