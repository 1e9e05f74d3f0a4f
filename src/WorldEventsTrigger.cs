/*
 * Base for a trigger that loads one kind of event data from the game data, finds entries by name
 * without regard to case and triggers them for an agent. Event creation and random choice are left
 * to subclasses. InitializeEvents must run first: it fills the data array and, for each month
 * 1..12, the list of periodical events whose bitmask includes that month. Random triggering
 * targets the local player's agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class WorldEventsTrigger<TData, TEvent> 
		where TData : WorldEventDataBase 
		where TEvent : WorldEventBase
	{
		#region Fields

		[Header("Runtime Debug (loaded from GDB)"), SerializeField]
		protected TData[] _eventData;

		/// <summary>
		/// Maps month numbers 1..12 to the periodical events eligible in that month; built by
		/// InitializeEvents for use by subclasses.
		/// </summary>
		protected readonly Dictionary<int, IList<TData>> _eventDataByMonth = new Dictionary<int, IList<TData>>();

		#endregion

		#region API
		
		public TData[] eventData => _eventData;

		/// <summary>
		/// Only logs when the subclass finds no eligible event; otherwise the event is activated on
		/// the local player's agent.
		/// </summary>
		public void TriggerRandomEvent(GameDate gameDate)
		{
			var agent = Player.localPlayer.worldEvents as IWorldEventAgent;
			Debug.Log(String.Format("Attempting to trigger new event for actor '{0}'.", agent.actor.actorName));

			var eventToTrigger = GetRandomEvent(gameDate, agent);
			if (eventToTrigger == null)
			{
				Debug.Log(String.Format("No eligible event for actor '{0}' found.", agent.actor.actorName));
				return;
			}

			//World events not always happen in controlled region and not always can be affecting an actor since not all actors have rights on that region
			agent.ActivateEvent(eventToTrigger);
		}

		public abstract void TriggerEvent(TData data, IWorldEventAgent agent);

		public abstract void TriggerEvent(TData data, IWorldEventAgent agent, WorldEventCreationParams parameters);

		/// <summary>
		/// Unknown names are logged as errors and ignored.
		/// </summary>
		public void TriggerEvent(string eventName, IWorldEventAgent agent)
		{
			var definition = GetEventDataByName(eventName);
			if (definition == null)
			{
				Debug.LogError(String.Format("Can't trigger event '{0}' - no data found", eventName));
				return;
			}

			TriggerEvent(definition, agent);
		}

		public void TriggerEvent(string eventName, IWorldEventAgent agent, WorldEventCreationParams parameters)
		{
			var definition = GetEventDataByName(eventName);
			if (definition == null)
			{
				Debug.LogError(String.Format("Can't trigger event '{0}' - no data found", eventName));
				return;
			}

			TriggerEvent(definition, agent, parameters);
		}

		TData GetEventDataByName(string eventName)
		{
			// Comparison ignores case, so when two names differ only by case the first in the
			// array wins.
			var definition = _eventData.FirstOrDefault(e => String.Equals(e.eventName, eventName, StringComparison.OrdinalIgnoreCase));

			return definition;
		}

		#endregion

		#region Abstract members 
		
		protected abstract TEvent GetRandomEvent(GameDate gameDate, IWorldEventAgent agent);

		#endregion

		#region Loader

		/// <summary>
		/// Replaces all twelve month lists, so calling this again rebuilds them from the current
		/// assets.
		/// </summary>
		public virtual void InitializeEvents()
		{
			_eventData = GameData.instance.GetAssetsRO(typeof(TData)).Cast<TData>().ToArray();

			//Month starts at 1
			for (var m = 1; m <= 12; m++)
			{
				var events = new List<TData>();
				
				_eventDataByMonth[m] = events;
				
				//Bitwise hash multiplier in order to compare 'eventData.when' later with a feasible speed 
				var monthFilter = 1 << (m - 1); 

				//Cache events 
				foreach (var e in _eventData)
				{
					// Month m maps to bit m-1; e.g. March is 1<<2 = 4, so an event whose when is 5
					// is listed for January and March.
					if (e.triggerMode != WorldEventTriggerMode.Periodical)
					{
						continue;
					}
					
					//Using bitwise to compare
					if ((monthFilter & e.when) == 0)
					{
						continue;
					}

					events.Add(e);
				}
			}
		}

		#endregion
	}
}
