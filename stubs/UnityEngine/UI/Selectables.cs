// Stand-in for UnityEngine.UI's controls (Selectable, Button, Toggle, ToggleGroup, ScrollRect, InputField, Dropdown): they keep their values and fire their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler
	{
		public bool interactable { get; set; } = true;
		// A selectable takes the pointer press itself, before the handlers of its parents (the start's click selects it).
		public virtual void OnPointerDown(PointerEventData eventData) { }
		/// <summary>
		/// Unity stops going up at a canvas group with ignoreParentGroups set; this stub has no
		/// such setting and checks every enabled group above.
		/// </summary>
		public virtual bool IsInteractable()
		{
			foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>())
				if (g.enabled && !g.interactable) return false;
			return interactable;
		}
		public virtual void Select() { if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject); }
		internal virtual void OnSelectionChanged(bool selected) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;
		public ToggleGroup group { get; set; }
		public bool isOn { get => on; set => Set(value, true); }
		public void SetIsOnWithoutNotify(bool value) => Set(value, false);
		internal void Set(bool value, bool notify, bool fromGroup = false)
		{
			if (on == value) return;
			if (!value && !fromGroup && group != null && !group.allowSwitchOff && !group.Others(this).Exists(o => o.isOn)) return;
			on = value;
			if (value && group != null) group.NotifyToggleOn(this, notify);
			if (notify) onValueChanged.Invoke(on);
		}
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff { get; set; }
		internal List<Toggle> Others(Toggle t) => new List<Toggle>(Array.FindAll(FindObjectsOfType<Toggle>(true), o => o.group == this && o != t));
		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			foreach (Toggle o in Others(toggle)) o.Set(false, sendCallback, true);
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		float current;
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public float value { get => current; set => Set(value, true); }
		public void SetValueWithoutNotify(float input) => Set(input, false);
		void Set(float input, bool notify)
		{
			float v = Mathf.Clamp(input, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
			if (current == v) return;
			current = v;
			if (notify) onValueChanged.Invoke(v);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public RectTransform content { get; set; }
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		/// <summary>
		/// This stub only stores the value; in Unity, reading it derives the position from the
		/// content's bounds, and setting it moves the content.
		/// </summary>
		public float verticalNormalizedPosition { get; set; }
	}

	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		string value = "";
		public SubmitEvent onEndEdit = new SubmitEvent();
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public string text
		{
			get => value;
			set { string v = value ?? ""; if (this.value == v) return; this.value = v; onValueChanged.Invoke(v); }
		}
		public bool isFocused { get; private set; }
		internal override void OnSelectionChanged(bool selected)
		{
			bool was = isFocused;
			isFocused = selected;
			if (was && !selected) onEndEdit.Invoke(value);
		}
	}

	public class Dropdown : Selectable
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
