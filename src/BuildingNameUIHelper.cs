/*
 * Shows a building's panel name in an input field and renames the building from edits. InitRoutine
 * waits until building is assigned, then removes the input field when the building is not
 * controlled by the local player; Update keeps the text in sync except while the field has focus.
 */
using System.Collections;
using UnityEngine;
using TMPro;

namespace ProjectAutomata {

	public class BuildingNameUIHelper : MonoBehaviour {

		public Building building;

		private TMP_InputField _inputField;

		private TMP_InputField inputField {
			get {
				if( _inputField == null )
					_inputField = GetComponent<TMP_InputField>();
				return _inputField;
			}
		}

		public void Awake() {
			StartCoroutine(InitRoutine());
		}

		private IEnumerator InitRoutine() {
			while(building == null) {
				yield return new WaitForEndOfFrame();
			}

			inputField.text = building.buildingPanelName;
			if(building.GetControlledBy() != Player.localPlayer) {
				// Once destroyed, the inputField getter finds no component and Update stops
				// refreshing.
				Destroy(GetComponent<TMP_InputField>());
			}
		}

		public void Update() {
			if(inputField == null) {
				return;
			}
			if(building == null || inputField.isFocused)
				return;

			inputField.text = building.buildingPanelName;
		}

		public void OnEditString( string str ) {
			if( str != building.buildingName )
				building.SetBuildingName(str);
		}
	}
}
