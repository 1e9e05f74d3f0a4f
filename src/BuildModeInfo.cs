/*
 * Answers build mode's questions about duplicating, demolishing and undoing from three inspector
 * flags, each true by default.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class BuildModeInfo : MonoBehaviour, IBuildModeInfo
	{
		public bool canBeDuplicated = true;

		public bool canBeDemolished = true;

		public bool canUndo = true;

		public bool CanBeDuplicated()
		{
			return this.canBeDuplicated;
		}

		public bool CanBeDemolished()
		{
			return this.canBeDemolished;
		}

		public bool CanBeUndone()
		{
			return this.canUndo;
		}
	}
}
