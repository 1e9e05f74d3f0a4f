using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Adds a step that lives on another game object to a composition, at its own queue number or
	/// at queue when overrideQueue is set.
	/// </summary>
	public class WGBehaviourExternal : MonoBehaviour
	{
		public WGBehaviour external;
		public bool overrideQueue;
		public int queue;
	}
}
