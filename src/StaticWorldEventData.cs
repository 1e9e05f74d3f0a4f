/*
 * Defines the asset for a static world event, with its opposite events, a multiple-instance flag,
 * an event type, and per-difficulty effects and durations. GetDifficulty maps 0, 1 and 2 to easy,
 * normal and hard. GetDifficulties yields them in that same order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "New World Event", menuName = "Project Automata/World Event")]
	[SavegameGameDataObject(gameDataType = "worldEvents")]
	public class StaticWorldEventData : WorldEventDataBase
	{
		public List<StaticWorldEventData> opposite;
		public bool allowMultiple = false;

		public WorldEventType type = WorldEventType.Neutral;

		[Header("DIFFICULTY")]
		public WorldEventDataDifficulty easy;
		public WorldEventDataDifficulty normal;
		public WorldEventDataDifficulty hard;

		/// <summary>
		/// This editor context menu item fires the event on the local player.
		/// </summary>
		[ContextMenu("Trigger")]
		void Trigger()
		{
			ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(this, Player.localPlayer.worldEvents);
		}

		/// <summary>
		/// This is the validator for the menu item of the same name; it keeps Trigger disabled
		/// outside play mode, where the managers it uses are not running.
		/// </summary>
		[ContextMenu("Trigger", true)]
		bool ValidateTrigger()
		{
			return Application.isPlaying;
		}


		public IEnumerable<WorldEventDataDifficulty> GetDifficulties()
		{
			yield return easy;
			yield return normal;
			yield return hard;
		}

		public WorldEventDataDifficulty GetDifficulty(int difficulty)
		{
			switch (difficulty)
			{
				case 0: return easy;
				case 1: return normal;
				case 2: return hard;
			}

			// Any other index throws, for example 3 or -1.
			throw new System.ArgumentOutOfRangeException();
		}
	}
}
