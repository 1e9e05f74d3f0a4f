/*
 * Context menu command that logs how many Transforms this object and its descendants have, itself
 * included.
 */
using UnityEngine;

namespace ProjectAutomata {

	public class GoCount : MonoBehaviour {

		[ContextMenu("Count children")]
		private void Count() {
			Debug.Log(GetComponentsInChildren<Transform>().Length);
		}
	}
}
