/*
 * When enabled in game, waits one frame, then fills the save-name field with the current world
 * name and focuses it. Pressing Return or keypad Enter fires triggerSave each time, whether or not
 * the field has focus.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ProjectAutomata
{
	public class SavegameInputFieldUI : MonoBehaviour
	{
		private void OnEnable()
		{
			base.StartCoroutine(this.Select());
		}

		private IEnumerator Select()
		{
			// The field is set and selected on the frame after OnEnable, not during it.
			yield return null;
			if (ManagerBehaviour<MainMenu>.instance != null && ManagerBehaviour<MainMenu>.instance.isIngame && this._inputField)
			{
				this._inputField.text = World.instance.worldName;
				EventSystem.current.SetSelectedGameObject(this._inputField.gameObject, new BaseEventData(EventSystem.current));
			}
			yield break;
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				this.triggerSave.Invoke();
			}
		}

		[SerializeField]
		private TMP_InputField _inputField;

		[SerializeField]
		private SavegameInputFieldUI.TriggerSaveEvent triggerSave;

		[Serializable]
		public class TriggerSaveEvent : UnityEvent
		{
		}
	}
}
