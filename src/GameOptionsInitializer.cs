/*
 * Applies the saved game options once, when this component starts.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class GameOptionsInitializer : MonoBehaviour
	{
		private void Start()
		{
			GameOptions.Apply();
		}
	}
}
