/*
 * Backs a UI scale prompt: the slider starts at the current scale, and SetSize writes changes
 * straight to GameOptions. Apply hides the prompt and records that in PlayerPrefs, so Awake
 * deactivates it on later loads.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class UIScaleViewModel : MonoBehaviour
	{
		public FloatSlider scaleSlider;

		public float uiScale => GameOptions.uiScale;
		public string screenSize => $"{Screen.width}x{Screen.height}";

		private bool hide
		{
			// 1 means hidden; the default of 0 shows the prompt until Apply is called.
			get => PlayerPrefs.GetInt("GameOptions_UIScaleView", 0) == 1;
			set => PlayerPrefs.SetInt("GameOptions_UIScaleView", value ? 1 : 0);
		}

		public void SetSize(double amount)
		{
			GameOptions.uiScale = (float) amount;
		}

		public void Awake()
		{
			scaleSlider.value = uiScale;
			if (hide)
			{
				gameObject.SetActive(false);
			}
		}

		public void Apply()
		{
			hide = true;
			gameObject.SetActive(false);
		}
	}
}
