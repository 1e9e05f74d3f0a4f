/*
 * Deletes the listed PlayerPrefs keys and applies the theme once per prefValue. Storing that value
 * under KEY makes later Awakes return early.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class PlayerPrefsResetter : MonoBehaviour
	{
		private const string KEY = "PlayerPrefsResetter.RESET_KEY";

		public string prefValue = System.Guid.NewGuid().ToString();

		[GameDataObjectProperty(typeof(Theme), null)]
		public Theme theme;

		public List<string> prefsToDelete;

		private void Awake()
		{
			if(PlayerPrefs.GetString(KEY, string.Empty) == prefValue)
			{
				return;
			}

			PlayerPrefs.SetString(KEY, prefValue);

			if(theme)
			{
				GameOptions.theme = theme;
			}

			foreach(string pref in prefsToDelete)
			{
				PlayerPrefs.DeleteKey(pref);
			}
		}

		[ContextMenu("Random Value")]
		private void RandomValue()
		{
			// A new value makes the next Awake run the reset again.
			prefValue = System.Guid.NewGuid().ToString();
		}
	}
}
