using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Runs the world loading steps one state per frame and keeps the latest state to show.
	/// </summary>
	public class WorldLoadingScreen : MonoBehaviour
	{
		public static WorldLoadingScreen instance { get; private set; }

		public WorldLoadState state { get; private set; }

		private void Awake()
		{
			instance = this;
		}

		public void StartLoading(IEnumerator<WorldLoadState>[] steps)
		{
			StartCoroutine(Load(steps));
		}

		private IEnumerator Load(IEnumerator<WorldLoadState>[] steps)
		{
			foreach (var step in steps)
				while (step.MoveNext())
				{
					// A step that yields no state only asks for a frame; the last state stays shown.
					if (step.Current != null)
						state = step.Current;
					yield return null;
				}
		}
	}
}
