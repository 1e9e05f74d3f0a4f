/*
 * Steps the UI scale up or down by amount from two input buttons, ignoring them while text is
 * being typed. If both buttons are pressed in the same frame, only the decrease applies.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class UiScaleKeyboardController : MonoBehaviour
	{
		[GameDataObjectProperty(typeof(InputButton))]
		public InputButton increaseButton;

		[GameDataObjectProperty(typeof(InputButton))]
		public InputButton decreaseButton;
		
		public OptionsUI uiScaleOptionsUi;
		public float amount = 0.05f;
		public Vector2 uiScaleMinMax = new Vector2(0.5f, 2f);

		private void Update()
		{
			if (Utils.IsInputtingTextToUI())
			{
				return;
			}
			
			if (decreaseButton && InputManager.GetButtonDown(decreaseButton))
			{
				SetUiScale(GameOptions.uiScale - amount);
			} else if (increaseButton && InputManager.GetButtonDown(increaseButton))
			{
				SetUiScale(GameOptions.uiScale + amount);
			}
		}

		private void SetUiScale(float value)
		{
			// The value is clamped and then snapped to a multiple of amount; 1.0 minus 0.05 gives
			// RoundToInt(0.95 / 0.05) = 19, times 0.05.
			GameOptions.uiScale = Mathf.Clamp(value, uiScaleMinMax.x, uiScaleMinMax.y);
			FixRoundingErrors();
			// Pushes the new value back into the options UI so its controls match.
			uiScaleOptionsUi.SyncLogicToUI();
		}

		private void FixRoundingErrors()
		{
			GameOptions.uiScale = Mathf.RoundToInt(GameOptions.uiScale / amount) * amount;
		}
	}
}
