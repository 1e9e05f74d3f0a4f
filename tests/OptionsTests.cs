/*
 * Drives the options view through its tabs as a player would. It checks each change on the live
 * setting it controls, then reads the player prefs file to check what a later start would load.
 * Each of the first two tests ends by deleting the prefs and applying the options again, so the
 * changed options and key bindings do not carry into later tests.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class OptionsTests
	{
		[Fact]
		public void OptionsViewSetsAppliesAndKeepsTheOptions()
		{
			GameStart.Menu();
			GameStart.Click("OptionsButton");
			GameStart.Click("GameplayTab");
			// In the gameplay tab, Next steps the autosave interval to another value, and nothing
			// takes effect until Apply.
			GameStart.Click("Next");
			GameStart.Click("Apply");
			Assert.Equal(3600f, GameOptions.autosaveInterval);

			GameStart.Click("AudioTab");
			// The slider's value is set directly rather than dragged, and Apply must still follow
			// before the master volume reaches AudioListener.volume, which is compared to three
			// decimals.
			GameObject.Find("AudioOptions").GetComponentInChildren<DynamicPercentageOptionUI>().sliderUi.slider.value = 0.8f;
			GameStart.Click("Apply");
			Assert.Equal(0.8f, AudioListener.volume, 3);

			GameStart.Click("GraphicsTab");
			GameStart.Click("Next");
			GameStart.Click("Apply");
			Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);

			GameStart.Click("InterfaceTab");
			// The scale-up key acts while the interface tab is open, with no Apply: 100% plus one
			// 5% step reads 105%, which the prefs below hold as 1.05.
			GameStart.Press(KeyCode.KeypadPlus);
			Assert.Equal("105%", GameObject.Find("InterfaceOptions").GetComponentInChildren<FloatSlider>().valueText.text);

			// What the next start reads.
			JObject prefs = JObject.Parse(File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
			// Keys and values are those the prefs file holds, and the full screen setting is
			// compared by its integer.
			Assert.Equal(3600f, (float)prefs["GameOptions_AutosaveInteval"]);
			Assert.Equal(0.8f, (float)prefs["GameOptions_SoundMasterVolume"], 3);
			Assert.Equal((int)FullScreenSetting.EXCUSIVE_FULLSCREEN, (int)prefs["GameOptions_FullScreen"]);
			Assert.Equal(1.05f, (float)prefs["GameOptions_UIScale"], 3);
			PlayerPrefs.DeleteAll();
			GameOptions.Apply();
		}

		[Fact]
		public void ReboundKeyWorksAndABoundKeyIsRefused()
		{
			GameStart.Menu();
			InputButton scaleUp = InputManager.instance.GetInputButton("UIScaleUp");
			GameStart.Click("OptionsButton");
			GameStart.Click("KeysTab");
			// Key1 waits for a new first key for UI scale up, and KeypadMinus is already bound to
			// UI scale down, so a dialog names that action and Option2 dismisses it.
			GameStart.Click("Key1");
			GameStart.Press(KeyCode.KeypadMinus);
			Assert.Contains("UI scale down", GameStart.Text("MainMenu/Dialog/Message"));
			GameStart.Click("Option2");
			GameStart.Click("Key1");
			GameStart.Press(KeyCode.PageUp);
			GameStart.Click("Apply");
			// PageUp is free, and Option1 answers the dialog that follows Apply before the binding
			// is read back.
			GameStart.Click("Option1");
			Assert.Equal(KeyCode.PageUp, InputManager.instance.GetKey(scaleUp, 0).keyCode);

			float scale = GameOptions.uiScale;
			// The old key no longer scales the interface, while the new one adds one 0.05 step.
			GameStart.Press(KeyCode.KeypadPlus);
			Assert.Equal(scale, GameOptions.uiScale);
			GameStart.Press(KeyCode.PageUp);
			Assert.Equal(scale + 0.05f, GameOptions.uiScale, 3);

			// What the next start reads.
			var keys = new Dictionary<InputButton, InputManager.InputEntry> { [scaleUp] = new InputManager.InputEntry { keys = scaleUp.keys } };
			var serializer = new InputSerializer();
			// A fresh serializer loads the stored binding for scaleUp by its name, as a next start
			// would.
			serializer.Initialize();
			serializer.LoadFromDisk(new Dictionary<string, InputButton> { [scaleUp.name] = scaleUp }, keys);
			Assert.Equal(KeyCode.PageUp, keys[scaleUp].keys[0].keyCode);

			// Default puts the default bindings back once Option1 answers its dialog, so
			// KeypadPlus is the first key again.
			GameStart.Click("Default");
			GameStart.Click("Option1");
			Assert.Equal(KeyCode.KeypadPlus, InputManager.instance.GetKey(scaleUp, 0).keyCode);
			PlayerPrefs.DeleteAll();
			GameOptions.Apply();
		}

		[Fact]
		public void KeyInUseIsReadFromTheCurrentBindings()
		{
			GameStart.Menu();
			// UI scale down is bound to End in code, so the conflict found on pressing End can
			// only come from the current bindings, not from the defaults.
			InputManager.instance.SetKeys(InputManager.instance.GetInputButton("UIScaleDown"), new[] { new Key { keyCode = KeyCode.End } });
			GameStart.Click("OptionsButton");
			GameStart.Click("KeysTab");
			GameStart.Click("Key1");
			GameStart.Press(KeyCode.End);
			Assert.Contains("UI scale down", GameStart.Text("MainMenu/Dialog/Message"));
		}
	}
}
