/*
 * Declares an empty component with no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata {
	public class HelpSystemUI : MonoBehaviour {
	}
}
