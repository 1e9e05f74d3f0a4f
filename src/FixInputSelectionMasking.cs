/*
 * Each frame until it is found, looks for the caret child named after the input field and, if that
 * child has no Graphic, gives it a fully transparent Image; once the caret is found the search
 * stops.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

namespace ProjectAutomata {
	[RequireComponent(typeof(InputField))]
	public class FixInputSelectionMasking : MonoBehaviour {

		private InputField _inputField;
		private Transform _caret;

		public void Awake() {
			_inputField = GetComponent<InputField>();
		}

		public void Update() {
			if(_caret == false) {
				_caret = _inputField.transform.Find(_inputField.transform.name + " Input Caret");
				if(_caret) {
					var graphic = _caret.GetComponent<Graphic>();
					if(!graphic) {
						var image = _caret.gameObject.AddComponent<Image>();
						image.color = new Color(1, 1, 1, 0);
					}
				}
			}
		}
	}
}
