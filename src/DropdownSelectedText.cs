/*
 * Each frame copies the text of the selected option of the Dropdown on the same GameObject, or an
 * empty string when the value is negative.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace ProjectAutomata {
	public class DropdownSelectedText : MonoBehaviour {

		public string selectedText;

		public void Update() {
			var dropdown = GetComponent<Dropdown>();
			if(dropdown.value < 0) {
				selectedText = string.Empty;
				return;
			}

			selectedText = dropdown.options[dropdown.value].text;
		}
	}
}
