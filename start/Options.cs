/*
 * Builds the main menu's options view at runtime out of plain GameObjects. MainMenuSetup takes the
 * options navigation entry, fills a GameOptionsUIConfig through Texts, makes one GameOptionsUI
 * panel per category and a key bindings panel, and hooks them up to tab buttons on a
 * NavigationMenuUI. The row prefabs for enum, percentage and dynamic percentage options are built
 * once and shared by all four category panels. The German language asset and the UI scale keys
 * come from Assets, and LanguagePopup looks that language up in GameData, so those assets have to
 * be registered before MainMenuSetup runs.
 */
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The main menu's options view (the game options by category, and the key bindings), the UI scale keys, the language popup
	/// of the first start, and the localization table that relabels the menu when the language changes.
	/// </summary>
	public static class Options
	{
		/// <summary>The navigation entry of the options view, one that MainMenu.ViewId leaves unnamed.</summary>
		public const int OptionsView = 3;
		/// <summary>
		/// Static initializers run in textual order, so this category must stay declared above
		/// scaleUp and scaleDown; otherwise Key would assign a null category to both buttons.
		/// </summary>
		static readonly ButtonCategory interfaceKeys = Asset<ButtonCategory>("interface", c => c.categoryName = "Interface");
		/// <summary>
		/// The orders 0 and 1 go into uiOrder, which puts scale up ahead of scale down inside the
		/// Interface category.
		/// </summary>
		static readonly InputButton scaleUp = Key("UIScaleUp", "UI scale up", KeyCode.KeypadPlus, 0), scaleDown = Key("UIScaleDown", "UI scale down", KeyCode.KeypadMinus, 1);

		/// <summary>
		/// Each button gets a one-element keys array holding its default key.
		/// </summary>
		static InputButton Key(string name, string displayName, KeyCode key, int order) => Asset<InputButton>(name, b =>
		{
			b.displayName = displayName;
			b.category = interfaceKeys;
			b.uiOrder = order;
			b.keys = new[] { new Key { keyCode = key } };
		});

		/// <summary>The assets in GameData: the second language (its texts come from data/mods/languages), the UI scale keys and their category.</summary>
		public static IEnumerable<Object> Assets() => new Object[]
		{
			Asset<Language>("lang_de-DE", l => { l.keycode = "de-DE"; l.displayName = "Deutsch"; }), interfaceKeys, scaleUp, scaleDown,
		};

		public static void MainMenuSetup(MainMenu menu, ModLoader modLoader)
		{
			// The graphics view lists the themes: one when the content holds none.
			if (GameData.instance.GetAssets<Theme>().Count == 0)
				GameData.instance.RegisterObject(Asset<Theme>("default", t => t.displayName = "Default"));

			// Relies on the main navigation having an entry at OptionsView (index 3) with at least
			// one content object; that object becomes the root of every panel below.
			GameObject view = menu.mainNavigation.menu[OptionsView].content[0];
			view.name = "OptionsView";
			UIButton("OptionsButton", menu.mainMenuWrappedObject, () => menu.mainNavigation.Select(OptionsView)).GetComponentInChildren<TextMeshProUGUI>(true).text = "Options";
			GameOptionsUIConfig config = view.AddComponent<GameOptionsUIConfig>();
			// The config has to be filled before the panels receive it in the loop below.
			Texts(config);
			// One prefab per option type; the same array is handed to each category panel.
			OptionsUI.OptionPrefab[] prefabs = { Prefab(OptionsUI.OptionType.Enum, EnumRow()), Prefab(OptionsUI.OptionType.Percentage, SliderRow<PercentageOptionUI>()),
				Prefab(OptionsUI.OptionType.DynamicPercentage, SliderRow<DynamicPercentageOptionUI>()) };
			NavigationMenuUI tabs = Child("Tabs", view).AddComponent<NavigationMenuUI>();
			// The order here fixes the indexes used below: Gameplay 0, Audio 1, Graphics 2,
			// Interface 3.
			GameOptionsUI[] panels = new[] { GameOptionsUI.OptionCategory.Gameplay, GameOptionsUI.OptionCategory.Audio, GameOptionsUI.OptionCategory.Graphics,
				GameOptionsUI.OptionCategory.Interface }.Select(c => Panel(c, view, config, prefabs)).ToArray();
			KeybindingsOptionsUI keys = KeyBindings(view, menu.dialog);
			// The key bindings panel is appended last, so there are five tab contents and the keys
			// tab is index 4.
			GameObject[] contents = panels.Select(p => p.gameObject).Append(keys.gameObject).ToArray();
			tabs.menu = contents.Select(c => new NavigationMenuUI.MenuEntry { content = new[] { c } }).ToArray();
			tabs.selectedOnEnable = 0;
			// The tab label is the panel's name with "Options" removed, so "GraphicsOptions"
			// becomes "Graphics" and "KeysOptions" becomes "Keys".
			for (int i = 0; i < contents.Length; i++) Tab(tabs, i, contents[i].name.Replace("Options", ""));

			UiScaleKeyboardController scaleKeys = menu.mainMenuMainObject.AddComponent<UiScaleKeyboardController>();
			scaleKeys.increaseButton = scaleUp;
			scaleKeys.decreaseButton = scaleDown;
			// panels[3] is the Interface panel, given the category order above.
			scaleKeys.uiScaleOptionsUi = panels[3];
			// panels[2] is the Graphics panel.
			menu.mainMenuMainObject.AddComponent<MainMenuHoykeys>().gameOptionsUi = panels[2];

			LanguagePopup(menu.mainMenuMainObject);
			// Added after the options view and the language popup have been built under the menu's
			// main object.
			menu.mainMenuMainObject.AddComponent<GameObjectLocalizationTable>().InitializeTable();
			// The mods bring the language texts; the language stored in the options is loaded again once they are read.
			modLoader.onContentLoaded.AddListener(() => I18n.LoadLanguage(GameOptions.language, true));
		}

		/// <summary>
		/// Each call gets its own copy of index. Capturing the loop's i directly would leave every
		/// tab selecting the final value of i.
		/// </summary>
		static void Tab(NavigationMenuUI tabs, int index, string name) =>
			UIButton(name + "Tab", tabs.gameObject, () => tabs.Select(index)).GetComponentInChildren<TextMeshProUGUI>(true).text = name;

		static OptionsUI.OptionPrefab Prefab(OptionsUI.OptionType type, OptionUI row) => new OptionsUI.OptionPrefab { optionType = type, prefab = row };

		static GameOptionsUI Panel(GameOptionsUI.OptionCategory category, GameObject view, GameOptionsUIConfig config, OptionsUI.OptionPrefab[] prefabs)
		{
			// The name comes from the enum value, for example "AudioOptions", and Tab later turns
			// it back into a label.
			GameObject panel = Child(category + "Options", view, false);
			GameOptionsUI ui = panel.AddComponent<GameOptionsUI>();
			ui.category = category;
			ui.config = config;
			ui.prefabs = prefabs;
			ui.optionParent = Child("Rows", panel).transform;
			GameOptionDescription description = Description<GameOptionDescription>(ui);
			// The warning label sits inside the description object, next to its headline and text.
			description.performanceWarning = Label("PerformanceWarning", description.gameObject).gameObject;
			description.performanceWarning.GetComponent<TextMeshProUGUI>().text = "May lower performance";
			// Apply writes the UI values through SyncUIToLogic, and Default calls SetDefault on
			// this panel alone.
			UIButton("Apply", panel, ui.SyncUIToLogic);
			UIButton("Default", panel, ui.SetDefault);
			return ui;
		}

		/// <summary>
		/// Used by both the category panels and the key bindings panel. T selects the description
		/// component, which gets a headline and a text label and is registered as the panel's
		/// descriptionController.
		/// </summary>
		static T Description<T>(OptionsUI ui) where T : OptionDescription
		{
			T description = Child("Description", ui.gameObject).AddComponent<T>();
			description.headline = Label("Headline", description.gameObject);
			description.description = Label("Text", description.gameObject);
			ui.descriptionController = description;
			return description;
		}

		/// <summary>
		/// Creates the prefab root named after the row kind, with a "Name" child label that every
		/// option row shares.
		/// </summary>
		static T Row<T>(string name) where T : OptionUI
		{
			GameObject row = EngineLoop.NewPrefab(name);
			T ui = row.AddComponent<T>();
			ui.label = EngineLoop.NewPrefab("Name", row.transform).AddComponent<TextMeshProUGUI>();
			return ui;
		}

		/// <summary>
		/// Builds a bare button under a prefab, which the prefab rows use in place of UIButton.
		/// </summary>
		static Button PrefabButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
		{
			Button button = EngineLoop.NewPrefab(name, parent).AddComponent<Button>();
			button.onClick.AddListener(onClick);
			return button;
		}

		// A row of choices that its arrows step through.
		static EnumOptionUI EnumRow()
		{
			// The arrows step the selection control through its values, the current one is shown
			// in "Value", and the dots go under "Dots".
			EnumOptionUI ui = Row<EnumOptionUI>("EnumOption");
			ui.selectionControl = ui.gameObject.AddComponent<EnumSelectionControl>();
			ui.selectionControl.label = EngineLoop.NewPrefab("Value", ui.transform).AddComponent<TextMeshProUGUI>();
			ui.dotsTransform = EngineLoop.NewPrefab("Dots", ui.transform).transform;
			PrefabButton("Previous", ui.transform, ui.selectionControl.Previous);
			PrefabButton("Next", ui.transform, ui.selectionControl.Next);
			return ui;
		}

		static T SliderRow<T>() where T : OptionUI
		{
			// The prefab name is the type name with "UI" removed: PercentageOptionUI gives
			// "PercentageOption".
			T ui = Row<T>(typeof(T).Name.Replace("UI", ""));
			FloatSlider slider = ui.gameObject.AddComponent<FloatSlider>();
			slider.slider = ui.gameObject.AddComponent<Slider>();
			slider.valueText = EngineLoop.NewPrefab("Value", ui.transform).AddComponent<TextMeshProUGUI>();
			// Only these two row types receive the slider; for any other T it is created but never
			// assigned.
			if (ui is PercentageOptionUI percentage) percentage.sliderUi = slider;
			if (ui is DynamicPercentageOptionUI dynamic) dynamic.sliderUi = slider;
			return ui;
		}

		/// <summary>The key bindings: a header a button category, a row a listed button with its two keys, the popup while a key is awaited.</summary>
		static KeybindingsOptionsUI KeyBindings(GameObject view, EasyDialog dialog)
		{
			GameObject panel = Child("KeysOptions", view, false);
			KeybindingsOptionsUI ui = panel.AddComponent<KeybindingsOptionsUI>();
			// Option rows and category headers share one parent, so headers and their rows are
			// interleaved in the same list.
			ui.optionParent = ui.categoriesParent = Child("Rows", panel).transform;
			Description<WorldOptionDescription>(ui);
			ui.easyDialog = dialog;
			ui.generalLocalizations = generalLocalizations;
			ui.localizations = Asset<KeybindingsLocalizations>("KeybindingsLocalizations", l =>
			{
				l.keybindingAppyTitle = "Key bindings";
				l.keybindingAppyMessage = "Apply the changed keys?";
				l.keybindingAppyOption = "Apply";
				l.duplicateKeyTitle = "Key in use";
				l.duplicateKeyMessage = "This key is already bound to {0}. Bind it anyway?";
				l.duplicateKeyOption = "Bind";
				l.resetToDefaultTitle = "Key bindings";
				l.resetToDefaultMessage = "Reset all keys to their defaults?";
				l.resetToDefaultOption = "Reset";
			});
			// Shown while a key is awaited, with the single label "Press a key".
			ui.keyBindingPopup = Child("PressAKey", panel, false);
			Label("Label", ui.keyBindingPopup).text = "Press a key";

			// A category header prefab: just a root with a "Name" text.
			GameObject header = EngineLoop.NewPrefab("KeyCategory");
			ui.categoryPrefab = header.AddComponent<KeyBindingCategoryView>();
			ui.categoryPrefab.name = EngineLoop.NewPrefab("Name", header.transform).AddComponent<TextMeshProUGUI>();
			KeybindingOptionUI row = Row<KeybindingOptionUI>("KeybindingOption");
			// Two key slots per row, the buttons Key1 and Key2 for slots 0 and 1.
			row.buttonTexts = new TMP_Text[] { KeyButton(row, 0), KeyButton(row, 1) };
			// Only the Keybinding option type has a prefab, so this panel can build nothing but
			// key rows.
			ui.prefabs = new[] { Prefab(OptionsUI.OptionType.Keybinding, row) };
			UIButton("Apply", panel, ui.Apply);
			UIButton("Default", panel, ui.SetDefault);
			return ui;
		}

		/// <summary>
		/// slot is a parameter, so each button's lambda rebinds its own slot; the child "Label"
		/// text is the one stored in buttonTexts.
		/// </summary>
		static TMP_Text KeyButton(KeybindingOptionUI row, int slot) =>
			EngineLoop.NewPrefab("Label", PrefabButton("Key" + (slot + 1), row.transform, () => row.StartRebind(slot)).transform).AddComponent<TextMeshProUGUI>();

		/// <summary>The popup of the first start: a button a language, the chosen one marked, and Confirm.</summary>
		static void LanguagePopup(GameObject menuRoot)
		{
			GameObject selection = Child("LanguageSelection", menuRoot);
			LanguageSelectionPopup controller = selection.AddComponent<LanguageSelectionPopup>();
			controller.popup = Child("LanguagePopup", selection, false);
			LanguageSelectionViewModel model = controller.popup.AddComponent<LanguageSelectionViewModel>();
			model.languagePopup = controller;
			// Assumes "lang_en-US" is already in GameData; it becomes the popup's default choice.
			model.defaultLanguage = GameData.instance.GetAsset<Language>("lang_en-US");
			// Exactly two choices, English first and then German.
			foreach (Language language in new[] { model.defaultLanguage, GameData.instance.GetAsset<Language>("lang_de-DE") })
			{
				GameObject button = Child(language.displayName, controller.popup);
				Label("Label", button).text = language.displayName;
				button.AddComponent<Button>();
				LanguageSelectionButtonViewModel choice = button.AddComponent<LanguageSelectionButtonViewModel>();
				choice.language = language;
				// A "*" child marks the chosen language and starts hidden.
				choice.selectedStateEnabledUi = Label("Selected", button).transform;
				choice.selectedStateEnabledUi.GetComponent<TextMeshProUGUI>().text = "*";
				choice.selectedStateEnabledUi.gameObject.SetActive(false);
			}
			UIButton("Confirm", controller.popup, model.ConfirmSelection);
		}

		// The names, descriptions and choices of the game options, as the options view's asset holds them.
		static void Texts(GameOptionsUIConfig config)
		{
			// Looks up the public field by name through reflection and replaces it with a new
			// entry whose description is always empty. Type.GetField returns null for an unknown
			// name, so a misspelled field makes SetValue throw.
			void Set(string field, string name, params string[] values) =>
				typeof(GameOptionsUIConfig).GetField(field).SetValue(config, new GameOptionsUIConfig.OptionUIConfig { name = name, description = "", values = values });
			// Options set without values get an empty values array from params; this one supplies
			// the shared Off/On pair.
			Set("onOffOption", "", "Off", "On");
			Set("autosaveIntervalOption", "Autosave", "Off", "6 minutes", "12 minutes", "15 minutes", "30 minutes", "60 minutes");
			// Thirteen values: "1" to "10" and then "Unlimited".
			Set("autosaveSlotsOption", "Autosave slots", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "Unlimited");
			Set("autoWhOption", "Automatic warehouses");
			Set("logisticRequestsEnabled", "Logistic requests");
			// Six values, which is every order of the three sources (3! = 6).
			Set("transportPriorityOption", "Transport priority", "Manual, requests, warehouses", "Manual, warehouses, requests", "Requests, manual, warehouses",
				"Requests, warehouses, manual", "Warehouses, manual, requests", "Warehouses, requests, manual");
			Set("skipIntroOption", "Skip intro");
			Set("analyticsOption", "Analytics");
			Set("slowGameOnAuctions", "Slow down on auctions");
			Set("autoSendToWarehouse", "Send to shops");
			Set("autoWaitTillFullOption", "Wait until full");
			Set("masterVolumeOption", "Master volume");
			Set("effectsVolumeOption", "Effects volume");
			Set("musicVolumeOption", "Music volume");
			Set("ambientVolumeOption", "Ambient volume");
			Set("uiVolumeOption", "Interface volume");
			Set("nonFocusedAudioOption", "Audio in background");
			Set("alertsAudioOption", "Alert sounds");
			Set("fullscreenOption", "Display mode", "Windowed", "Borderless", "Fullscreen");
			Set("resolutionOption", "Resolution");
			Set("colorGradingOption", "Colours", "Neutral", "Cold", "Normal", "Warm");
			Set("themeOption", "Theme");
			Set("cameraParticlesOption", "Camera particles");
			Set("shadowFilteringOption", "Shadows", "Off", "Hard", "Soft");
			Set("shadowQualityOption", "Shadow quality", "Low", "Medium", "High", "Very high");
			Set("shadowDistanceOption", "Shadow distance", "15%", "30%", "45%", "60%", "75%", "90%");
			Set("anisoOption", "Texture filtering", "Off", "On", "Everywhere");
			Set("aaOption", "Anti-aliasing", "Off", "FXAA", "TAA");
			Set("vsyncOption", "Vertical sync");
			Set("aoOption", "Ambient occlusion");
			Set("bloomOption", "Bloom");
			Set("vignetteOption", "Vignette");
			Set("cloudsOption", "Clouds");
			Set("fogOption", "Fog", "Off", "Low", "High");
			Set("sharpenOption", "Sharpen", "None", "Low", "Medium", "High");
			Set("dofOption", "Depth of field");
			Set("uiScaleOption", "UI scale");
			Set("incomePopupsOption", "Income popups");
			Set("expensePopupsOption", "Expense popups");
			Set("demolishConfirmation", "Confirm demolition");
			Set("storageFullAlertsOption", "Storage full alerts");
			Set("missingInputAlertsOption", "Missing input alerts");
			Set("currencyFormat", "Short amounts");
			Set("helpTypeOption", "Help", "None", "Critical", "All");
			Set("languageOption", "Language");
		}
	}
}
