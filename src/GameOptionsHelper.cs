/*
 * Links two progress bars to the global sound and music volumes: Start copies the GameOptions
 * values into the bars, and UpdateSettingsFromUI writes the bars' percentages back without
 * clamping or conversion.
 */
using UnityEngine;

namespace ProjectAutomata {
	public class GameOptionsHelper : MonoBehaviour {

		public ProgressbarUI soundsSlider;
		public ProgressbarUI musicSlider;

		public float soundsValue {
			get { return GameOptions.soundEffectsValue; }
			set { GameOptions.soundEffectsValue = value; }
		}

		public float musicValue {
			get { return GameOptions.soundMusicVolume; }
			set { GameOptions.soundMusicVolume = value; }
		}

		public void Start() {
			soundsSlider.percentage = soundsValue;
			musicSlider.percentage = musicValue;
		}

		public void UpdateSettingsFromUI() {
			soundsValue = soundsSlider.percentage;
			musicValue = musicSlider.percentage;
		}
	}
}
