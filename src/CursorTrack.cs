/*
 * Moves its object to the pointer position when enabled and every frame.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

namespace ProjectAutomata {
	public class CursorTrack : MonoBehaviour {

		private void OnEnable() {
			UpdatePosition();
		}

		private void Update() {
			UpdatePosition();
		}

		private void UpdatePosition() {
			var parent = transform.parent as RectTransform;
			var rectTransform = transform as RectTransform;
			// Under a RectTransform parent the screen point is converted into the parent's local
			// space with no camera; otherwise the screen position is used directly as the world
			// position.
			if(rectTransform && parent) {
				Vector2 localPos;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, InputManager.pointerPosition, null, out localPos);
				rectTransform.anchoredPosition = localPos;
				return;
			}

			transform.position = InputManager.pointerPosition;
		}
	}
}
