/*
 * Plays UI sounds for a TMP input field: one per typed character and another when the text is
 * submitted. Handlers are attached in OnEnable and detached in OnDisable, so toggling the object
 * never stacks duplicate sounds.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
	public class SoundManagerOnInputType : MonoBehaviour
	{
		private void Reset()
		{
			this.inputField = base.GetComponent<TMP_InputField>();
		}

		private void OnEnable()
		{
			if (this.inputField)
			{
				TMP_InputField tmp_InputField = this.inputField;
				// Delegate.Combine keeps any validator already assigned instead of replacing it.
				tmp_InputField.onValidateInput = (TMP_InputField.OnValidateInput)Delegate.Combine(tmp_InputField.onValidateInput, new TMP_InputField.OnValidateInput(this.OnValidateInput));
				this.inputField.onSubmit.AddListener(new UnityAction<string>(this.OnEndEdit));
			}
		}

		private void OnDisable()
		{
			if (this.inputField)
			{
				TMP_InputField tmp_InputField = this.inputField;
				// Removal works with a fresh delegate because delegates to the same method and
				// target compare equal; the same holds for the UnityAction removed below.
				tmp_InputField.onValidateInput = (TMP_InputField.OnValidateInput)Delegate.Remove(tmp_InputField.onValidateInput, new TMP_InputField.OnValidateInput(this.OnValidateInput));
				this.inputField.onSubmit.RemoveListener(new UnityAction<string>(this.OnEndEdit));
			}
		}

		private void OnEndEdit(string value)
		{
			SoundManager.Instance.PlayOneShot("OnFinishedTyped", SoundManager.SoundClipSets.UI, null, GameOptions.soundUiVolume);
		}

		/// <summary>
		/// Returns the character unchanged, so the hook only adds sound and never alters or blocks
		/// input.
		/// </summary>
		private char OnValidateInput(string text, int index, char addedChar)
		{
			SoundManager.Instance.PlayOneShot("OnTyped", SoundManager.SoundClipSets.UI, null, GameOptions.soundUiVolume);
			return addedChar;
		}

		[SerializeField]
		private TMP_InputField inputField;
	}
}
