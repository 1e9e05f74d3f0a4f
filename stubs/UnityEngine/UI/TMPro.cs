// Stand-in for TMPro (TextMeshPro): text components, the input field and the dropdown keep their values and fire their events; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		string value = "";
		public virtual string text { get => value; set => this.value = value ?? ""; }
		public float fontSize { get; set; } = 36f;
		public void SetText(string sourceText) => text = sourceText;
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}

	public class TMP_InputField : Selectable
	{
		public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SelectionEvent : UnityEvent<string> { }

		string value = "";
		public OnValidateInput onValidateInput;
		public SubmitEvent onEndEdit = new SubmitEvent();
		public SubmitEvent onSubmit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SelectionEvent onDeselect = new SelectionEvent();
		public TMP_Text textComponent { get; set; }
		public CharacterValidation characterValidation { get; set; }
		public int characterLimit { get; set; }
		public bool isFocused { get; private set; }
		public string text
		{
			get => value;
			set
			{
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
				if (this.value == v) return;
				this.value = v;
				if (textComponent != null) textComponent.text = v;
				onValueChanged.Invoke(v);
			}
		}
		/// <summary>
		/// The field gets the focus at once here, whereas TextMesh Pro activates it on the field's
		/// next update.
		/// </summary>
		public void ActivateInputField() => isFocused = true;
		// As the engine's: a field that is switched off loses the focus.
		protected override void OnDisable() { if (isFocused) OnSelectionChanged(false); }
		internal override void OnSelectionChanged(bool selected)
		{
			bool was = isFocused;
			isFocused = selected;
			if (was && !selected) { onEndEdit.Invoke(value); onDeselect.Invoke(value); }
		}
	}

	public class TMP_Dropdown : Selectable
	{
		[Serializable] public class DropdownEvent : UnityEvent<int> { }
		public class OptionData
		{
			public string text;
			public Sprite image;
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}
		int selected;
		public List<OptionData> options { get; set; } = new List<OptionData>();
		public DropdownEvent onValueChanged = new DropdownEvent();
		public int value
		{
			get => selected;
			set { int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1); if (v == selected) return; selected = v; onValueChanged.Invoke(v); }
		}
	}
}
