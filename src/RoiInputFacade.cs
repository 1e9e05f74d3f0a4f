/*
 * Feeds Unity's UI event system pointer and button data from InputManager instead of the default
 * input.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	public class RoiInputFacade : BaseInput
	{
		protected override void Awake()
		{
			base.Awake();
			// Registering as inputOverride on a sibling input module is what makes the module read
			// from this class.
			BaseInputModule component = base.GetComponent<BaseInputModule>();
			if (component)
			{
				component.inputOverride = this;
			}
		}

		public override Vector2 mousePosition
		{
			get
			{
				return InputManager.pointerPosition;
			}
		}

		public override bool mousePresent
		{
			get
			{
				return InputManager.pointerPresent;
			}
		}

		public override bool GetButtonDown(string buttonName)
		{
			return InputManager.GetButtonDown(buttonName);
		}

		public override float GetAxisRaw(string axisName)
		{
			// A null or empty axis name yields zero without reaching the base lookup.
			if (string.IsNullOrEmpty(axisName))
			{
				return 0f;
			}
			return base.GetAxisRaw(axisName);
		}
	}
}
