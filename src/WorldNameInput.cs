/*
 * Links a TMP input field to the world's name: ending an edit stores the text, and the field is
 * refilled when the world becomes ready.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class WorldNameInput : MonoBehaviour, IWorldReadyListener
	{
		public void OnEndEditString(string str)
		{
			World.instance.worldName = str;
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			GetComponent<TMPro.TMP_InputField>().text = World.instance.worldName;
		}
	}
}
