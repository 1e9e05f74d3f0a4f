/*
 * Keeps a TMP input field disabled until it is pressed: pointer down enables, activates and
 * selects it, and submitting or deselecting disables it again. Reset fills the reference from the
 * same GameObject, and OnDestroy removes both listeners if the field still exists.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace ProjectAutomata {

	public class ClickableTextInput : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {

		public TMP_InputField inputField;

		private void Reset() {
			inputField = GetComponent<TMP_InputField>();
		}

		private void Awake() {
			inputField.enabled = false;
			inputField.onDeselect.AddListener(OnDeselect);
			inputField.onSubmit.AddListener(OnSubmit);
		}

		private void OnDestroy() {
			if(inputField) {
				inputField.onDeselect.RemoveListener(OnDeselect);
				inputField.onSubmit.RemoveListener(OnSubmit);
			}
		}

		private void OnSubmit(string arg0) {
			inputField.enabled = false;
		}

		private void OnDeselect(string arg0) {
			inputField.enabled = false;
		}

		public void OnPointerClick(PointerEventData eventData) {

		}

		public void OnPointerDown(PointerEventData eventData) {
			inputField.enabled = true;
			inputField.ActivateInputField();
			inputField.Select();
		}

		public void OnPointerUp(PointerEventData eventData) {

		}
	}
}
