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
	/// <summary>
	/// Starts the game as the start does (its scenes, the intro skipped, frames until the main menu shows) for the tests of the main
	/// menu's collection, which run one after the other. The player prefs and key bindings begin from the defaults; the game data
	/// begins afresh from the start's and is dropped at the end, as the mods fill it.
	/// </summary>
	public class MainMenuStart : System.IDisposable
	{
		/// <summary>The start's scenes and their GameData, registered before any test registers a GameData of its own.</summary>
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register() => Start.Scenes.Register();

		public MainMenuStart()
		{
			PlayerPrefs.DeleteAll();
			Object.DestroyImmediate(GameData.instance);
			ModLoader.instance = null;
			SceneManager.LoadScene(0);
			EngineLoop.RunFrames(10);
			Input.PressKey(KeyCode.Escape);
			for (int i = 0; i < 300 && !MainMenu.IsShown; i++) EngineLoop.RunFrame();
			Assert.True(MainMenu.IsShown);
			InputManager.instance.SetDefaultKeys();
			InputManager.instance.SaveOverridesToDisk();
		}

		public void Dispose()
		{
			Object.DestroyImmediate(GameData.instance);
			ModLoader.instance = null;
			PlayerPrefs.DeleteAll();
		}

		public static void Click(string name)
		{
			Assert.True(EventSystem.SimulateClick(name), name);
			EngineLoop.RunFrame();
		}

		public static void Press(KeyCode key)
		{
			Input.PressKey(key);
			EngineLoop.RunFrames(3);
		}

		public static string Text(string path) => GameObject.Find(path).GetComponent<TextMeshProUGUI>().text;
	}

	[CollectionDefinition("Main menu")]
	public class MainMenuCollection : ICollectionFixture<MainMenuStart> { }

	[Collection("Main menu")]
	public class OptionsTests
	{
		[Fact]
		public void OptionsViewSetsAppliesAndKeepsTheOptions()
		{
			MainMenuStart.Click("OptionsButton");
			MainMenuStart.Click("GameplayTab");
			MainMenuStart.Click("Next");
			MainMenuStart.Click("Apply");
			Assert.Equal(3600f, GameOptions.autosaveInterval);

			MainMenuStart.Click("AudioTab");
			GameObject.Find("AudioOptions").GetComponentInChildren<DynamicPercentageOptionUI>().sliderUi.slider.value = 0.8f;
			MainMenuStart.Click("Apply");
			Assert.Equal(0.8f, AudioListener.volume, 3);

			MainMenuStart.Click("GraphicsTab");
			MainMenuStart.Click("Next");
			MainMenuStart.Click("Apply");
			Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);

			MainMenuStart.Click("InterfaceTab");
			MainMenuStart.Press(KeyCode.KeypadPlus);
			Assert.Equal("105%", GameObject.Find("InterfaceOptions").GetComponentInChildren<FloatSlider>().valueText.text);

			// What the next start reads.
			JObject prefs = JObject.Parse(File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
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
			InputButton scaleUp = InputManager.instance.GetInputButton("UIScaleUp");
			MainMenuStart.Click("OptionsButton");
			MainMenuStart.Click("KeysTab");
			MainMenuStart.Click("Key1");
			MainMenuStart.Press(KeyCode.KeypadMinus);
			Assert.Contains("UI scale down", MainMenuStart.Text("MainMenu/Dialog/Message"));
			MainMenuStart.Click("Option2");
			MainMenuStart.Click("Key1");
			MainMenuStart.Press(KeyCode.PageUp);
			MainMenuStart.Click("Apply");
			MainMenuStart.Click("Option1");
			Assert.Equal(KeyCode.PageUp, InputManager.instance.GetKey(scaleUp, 0).keyCode);

			float scale = GameOptions.uiScale;
			MainMenuStart.Press(KeyCode.KeypadPlus);
			Assert.Equal(scale, GameOptions.uiScale);
			MainMenuStart.Press(KeyCode.PageUp);
			Assert.Equal(scale + 0.05f, GameOptions.uiScale, 3);

			// What the next start reads.
			var keys = new Dictionary<InputButton, InputManager.InputEntry> { [scaleUp] = new InputManager.InputEntry { keys = scaleUp.keys } };
			var serializer = new InputSerializer();
			serializer.Initialize();
			serializer.LoadFromDisk(new Dictionary<string, InputButton> { [scaleUp.name] = scaleUp }, keys);
			Assert.Equal(KeyCode.PageUp, keys[scaleUp].keys[0].keyCode);

			MainMenuStart.Click("Default");
			MainMenuStart.Click("Option1");
			Assert.Equal(KeyCode.KeypadPlus, InputManager.instance.GetKey(scaleUp, 0).keyCode);
			PlayerPrefs.DeleteAll();
			GameOptions.Apply();
		}
	}
}
