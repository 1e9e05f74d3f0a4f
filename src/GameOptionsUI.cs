/*
 * Builds the settings widgets for one category of the options screen and binds each of them to a
 * value in GameOptions. Bootstrap switches on category, creates each widget through Create, and
 * gives it a getter that turns the stored value into a slider number or a list index, plus a
 * setter that turns the widget's value back into the stored type. Each widget also gets a
 * registered description and is added to the inherited options list. SyncUIToLogic writes widget
 * values into GameOptions, applies them, and reads them back. SetDefault deletes the stored
 * PlayerPrefs keys for the category, then refreshes the widgets and applies.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata {
	public class GameOptionsUI : OptionsUI {
		/// <summary>
		/// The explicit integer values let a serialized category map to a fixed branch in both
		/// Bootstrap and SetDefault.
		/// </summary>
		public enum OptionCategory : int {
			Gameplay = 0,
			Controls = 1,
			Audio = 2,
			Graphics = 3,
			Interface = 4
		}

		/// <summary>
		/// Chooses the branch that Bootstrap and SetDefault run. A value outside the five named
		/// members makes Bootstrap create nothing and makes SetDefault delete no keys.
		/// </summary>
		public OptionCategory category;

		/// <summary>
		/// Supplies the name, description and label list for every option. Bootstrap reads it in
		/// every branch, so it must be set before Bootstrap runs.
		/// </summary>
		public GameOptionsUIConfig config;

		/// <summary>
		/// Filled only by the Graphics branch. The resolution getter and setter read this field
		/// each time they run, so the list index they use refers to whatever array the field holds
		/// at that moment.
		/// </summary>
		private Vector2Int[] resolutions;

		/// <summary>
		/// Each position lines up with the label at the same position in
		/// config.autosaveIntervalOption.values. For example, a stored 900f gives index 3, and
		/// choosing index 1 stores 360f. The getter uses Array.IndexOf, which compares exactly, so
		/// a stored value that matches no entry gives -1.
		/// </summary>
		private static readonly float[] autosaveIntervalValues = new[] {
			float.PositiveInfinity,
			360f,
			720f,
			900f,
			1800f,
			3600f
		};

		/// <summary>
		/// Positions line up with config.autosaveSlotsOption.values. For example, a stored 5 gives
		/// index 4, and index 10 stores int.MaxValue. Any stored count that is not in this list
		/// makes the getter return -1.
		/// </summary>
		private static readonly int[] autosaveSlotsValues = new[] {
			1,
			2,
			3,
			4,
			5,
			6,
			7,
			8,
			9,
			10,
			int.MaxValue
		};

		/// <summary>
		/// Positions line up with config.shadowDistanceOption.values. For example, 0.45f gives
		/// index 2, and index 5 stores 0.9f. The float match is exact, so a stored value such as
		/// 0.5f would give -1.
		/// </summary>
		private static readonly float[] shadowDistanceValues = new[] {
			0.15f,
			0.3f,
			0.45f,
			0.6f,
			0.75f,
			0.9f
		};

		/// <summary>
		/// Does a linear search and returns the index of the first entry whose x and y both match,
		/// or -1 when none does. For example, a saved 1280x720 that Screen.resolutions did not
		/// report gives -1.
		/// </summary>
		private static int Vector2IntIndexOf(Vector2Int[] array, int x, int y) {
			for (int i = 0; i < array.Length; i++)
				if (array[i].x == x && array[i].y == y) return i;
			return -1;
		}

		/// <summary>
		/// Runs the three setup steps in a fixed order: bind getter and setter, register the
		/// description, append to options. It returns the same widget so that callers can chain
		/// SetSliderProps or SetEnumValues onto it. Widgets set up here enter options at the moment
		/// of the call, not at the end of their branch.
		/// </summary>
		private T InitializeOption<T>(T option, string name, OptionUI.Getter getter, OptionUI.Setter setter, OptionDescriptionModel description) where T : OptionUI {
			option.Initialize(getter, setter, name);
			RegisterDescription(option, description);
			this.options.Add(option);

			return option;
		}

		/// <summary>
		/// Wraps a plain description string in a GameOptionDescriptionModel, with both warning
		/// flags off unless asked. The option name serves as both the widget label and the
		/// description title.
		/// </summary>
		private T InitializeOption<T>(T option, string name, OptionUI.Getter getter, OptionUI.Setter setter, string description, bool performanceWarning = false, bool scaleWarning = false) where T : OptionUI {
			GameOptionDescriptionModel description2 = new GameOptionDescriptionModel(name, description, performanceWarning, scaleWarning);
			return InitializeOption(option, name, getter, setter, description2);
		}

		/// <summary>
		/// Interface and part of Graphics use the InitializeOption helper, so those widgets join
		/// options in creation order. Gameplay, Controls, Audio and most of Graphics bind each
		/// widget by hand and append them in an Add block at the end of the branch. In those
		/// branches the Add block alone sets the list order.
		/// </summary>
		public override void Bootstrap() {
			// These labels serve every two-state widget. Boolean getters return 1 for true and 0
			// for false, and boolean setters treat index 1 as true, so the label at index 1 stands
			// for the enabled state of those options.
			string[] yesNoValues = config.onOffOption.values;
			switch (category) {
				case OptionCategory.Interface:
					PercentageOptionUI uiScale = Create<PercentageOptionUI>(OptionType.Percentage);
					// The slider runs from 0.5 to 4 in steps of 0.05. The setter casts the
					// slider's value to float before storing it.
					InitializeOption(uiScale, config.uiScaleOption.name, () => GameOptions.uiScale, value => GameOptions.uiScale = (float) value, config.uiScaleOption.description).SetSliderProps(0.5f, 4f, 0.05f);

					EnumOptionUI incomePopups = Create<EnumOptionUI>(OptionType.Enum);
					// The stored OnOffSetting is handed straight to the widget, and the setter
					// casts the widget value back to OnOffSetting.
					InitializeOption(incomePopups, config.incomePopupsOption.name, () => GameOptions.showIncomePopups, value => GameOptions.showIncomePopups = (OnOffSetting) value, config.incomePopupsOption.description).SetEnumValues(yesNoValues);

					EnumOptionUI expenseNotifs = Create<EnumOptionUI>(OptionType.Enum);
					InitializeOption(expenseNotifs, config.expensePopupsOption.name, () => GameOptions.showExpensePopups, value => GameOptions.showExpensePopups = (OnOffSetting) value, config.expensePopupsOption.description).SetEnumValues(yesNoValues);

					EnumOptionUI demolishConfirm = Create<EnumOptionUI>(OptionType.Enum);
					// The setting is stored as a bool. The getter converts it to an OnOffSetting
					// through 1 or 0, and the setter stores true only when the chosen value equals
					// OnOffSetting.ON.
					InitializeOption(demolishConfirm, config.demolishConfirmation.name, () => (OnOffSetting) (GameOptions.demolishConfirmation ? 1 : 0), value => GameOptions.demolishConfirmation = (OnOffSetting) value == OnOffSetting.ON, config.demolishConfirmation.description).SetEnumValues(yesNoValues);

					EnumOptionUI storageAlerts = Create<EnumOptionUI>(OptionType.Enum);
					InitializeOption(storageAlerts, config.storageFullAlertsOption.name, () => (OnOffSetting) (GameOptions.storageFullAlerts ? 1 : 0), value => GameOptions.storageFullAlerts = (OnOffSetting) value == OnOffSetting.ON, config.storageFullAlertsOption.description).SetEnumValues(yesNoValues);

					EnumOptionUI missingResAlerts = Create<EnumOptionUI>(OptionType.Enum);
					InitializeOption(missingResAlerts, config.missingInputAlertsOption.name, () => (OnOffSetting) (GameOptions.missingInputAlerts ? 1 : 0), value => GameOptions.missingInputAlerts = (OnOffSetting) value == OnOffSetting.ON, config.missingInputAlertsOption.description).SetEnumValues(yesNoValues);

					EnumOptionUI currencyFormat = Create<EnumOptionUI>(OptionType.Enum);
					// The setter casts the selected index straight to CurrencyFormat.
					InitializeOption(currencyFormat, config.currencyFormat.name, () => GameOptions.currencyFormat, value => GameOptions.currencyFormat = (CurrencyFormat) value, config.currencyFormat.description).SetEnumValues(yesNoValues);

					EnumOptionUI showHelp = Create<EnumOptionUI>(OptionType.Enum);
					// Uses its own label list, so HelpType member values double as label indices.
					InitializeOption(showHelp, config.helpTypeOption.name, () => GameOptions.helpType, value => GameOptions.helpType = (HelpType) value, config.helpTypeOption.description).SetEnumValues(config.helpTypeOption.values);

					// The language choice is built only when isIngame is false, so the in-game
					// Interface tab shows one widget fewer.
					if (!ManagerBehaviour<MainMenu>.instance.isIngame) {
						// The getter and setter both capture this one snapshot, and the labels are
						// built from the same array. Index i therefore always means langs[i]. A
						// current language that is not in the array gives -1.
						Language[] langs = I18n.GetLanguages().ToArray();
						EnumOptionUI language = InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.languageOption.name, () => Array.IndexOf(langs, GameOptions.language), value => GameOptions.language = langs[(int) value], config.languageOption.description);
						language.SetEnumValues(langs.Select(l => l.displayName).ToArray());
					}

					break;
				case OptionCategory.Gameplay:
					// All ten widgets are created first and joined to options only after every one
					// of them is bound.
					EnumOptionUI autosaveInterval = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI autosaveSlots = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI autoWhEnabled = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI logisticRequestsEnabled = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI logisticRequestPriority = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI analyticsEnabled = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI skipIntro = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI slowGameOnAuctions = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI autoSendToWarehouse = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI autoWaitTillFull = Create<EnumOptionUI>(OptionType.Enum);

					// This local has the same name as the static numeric array. The lambdas
					// therefore qualify the static one with GameOptionsUI, while the local holds
					// the display labels.
					string[] autosaveIntervalValues = config.autosaveIntervalOption.values;
					// The getter maps the stored interval to its index, and the setter maps the
					// chosen index back to the number. For example, choosing index 2 stores 720f.
					autosaveInterval.Initialize(() => Array.IndexOf(GameOptionsUI.autosaveIntervalValues, GameOptions.autosaveInterval), val => GameOptions.autosaveInterval = GameOptionsUI.autosaveIntervalValues[(int) val], config.autosaveIntervalOption.name);
					autosaveInterval.SetEnumValues(autosaveIntervalValues);
					RegisterDescription(autosaveInterval, new GameOptionDescriptionModel(config.autosaveIntervalOption.name, config.autosaveIntervalOption.description));

					string[] autosaveSlotsValues = config.autosaveSlotsOption.values;
					autosaveSlots.Initialize(() => Array.IndexOf(GameOptionsUI.autosaveSlotsValues, GameOptions.autosaveSlots), val => GameOptions.autosaveSlots = GameOptionsUI.autosaveSlotsValues[(int) val], config.autosaveSlotsOption.name);
					autosaveSlots.SetEnumValues(autosaveSlotsValues);
					RegisterDescription(autosaveSlots, new GameOptionDescriptionModel(config.autosaveSlotsOption.name, config.autosaveSlotsOption.description));

					// Unlike the other boolean setters here, this one treats any nonzero index as
					// enabled rather than only index 1.
					logisticRequestsEnabled.Initialize(() => GameOptions.logisticRequestsEnabled ? 1 : 0, val => GameOptions.logisticRequestsEnabled = (int) val != 0, config.logisticRequestsEnabled.name);
					logisticRequestsEnabled.SetEnumValues(config.onOffOption.values);
					RegisterDescription(logisticRequestsEnabled, new GameOptionDescriptionModel(config.logisticRequestsEnabled.name, config.logisticRequestsEnabled.description));

					// The stored TransportPriority is used directly as the index into
					// config.transportPriorityOption.values.
					logisticRequestPriority.Initialize(() => GameOptions.transportPriority, val => GameOptions.transportPriority = (TransportPriority) val, config.transportPriorityOption.name);
					logisticRequestPriority.SetEnumValues(config.transportPriorityOption.values);
					RegisterDescription(logisticRequestPriority, new GameOptionDescriptionModel(config.transportPriorityOption.name, config.transportPriorityOption.description));

					autoWhEnabled.Initialize(() => GameOptions.autoWhEnabled ? 1 : 0, val => GameOptions.autoWhEnabled = (int) val == 1, config.autoWhOption.name);
					autoWhEnabled.SetEnumValues(yesNoValues);
					RegisterDescription(autoWhEnabled, new GameOptionDescriptionModel(config.autoWhOption.name, config.autoWhOption.description));

					skipIntro.Initialize(() => GameOptions.skipIntro ? 1 : 0, val => GameOptions.skipIntro = (int) val == 1, config.skipIntroOption.name);
					skipIntro.SetEnumValues(yesNoValues);
					RegisterDescription(skipIntro, new GameOptionDescriptionModel(config.skipIntroOption.name, config.skipIntroOption.description));

					analyticsEnabled.Initialize(() => GameOptions.analyticsEnabled ? 1 : 0, val => GameOptions.analyticsEnabled = (int) val == 1, config.analyticsOption.name);
					analyticsEnabled.SetEnumValues(yesNoValues);
					RegisterDescription(analyticsEnabled, new GameOptionDescriptionModel(config.analyticsOption.name, config.analyticsOption.description));

					slowGameOnAuctions.Initialize(() => GameOptions.slowGameOnAuctions ? 1 : 0, val => GameOptions.slowGameOnAuctions = (int) val == 1, config.slowGameOnAuctions.name);
					slowGameOnAuctions.SetEnumValues(yesNoValues);
					RegisterDescription(slowGameOnAuctions, new GameOptionDescriptionModel(config.slowGameOnAuctions.name, config.slowGameOnAuctions.description));

					// This widget is labelled from config.autoSendToWarehouse but reads and writes
					// GameOptions.autoSendToShop.
					autoSendToWarehouse.Initialize(() => GameOptions.autoSendToShop ? 1 : 0, val => GameOptions.autoSendToShop = (int) val == 1, config.autoSendToWarehouse.name);
					autoSendToWarehouse.SetEnumValues(yesNoValues);
					RegisterDescription(autoSendToWarehouse, new GameOptionDescriptionModel(config.autoSendToWarehouse.name, config.autoSendToWarehouse.description));

					autoWaitTillFull.Initialize(() => GameOptions.autoWaitTillFull ? 1 : 0, val => GameOptions.autoWaitTillFull = (int) val == 1, config.autoWaitTillFullOption.name);
					autoWaitTillFull.SetEnumValues(yesNoValues);
					RegisterDescription(autoWaitTillFull, new GameOptionDescriptionModel(config.autoWaitTillFullOption.name, config.autoWaitTillFullOption.description));

					// This block sets the list order. autoWhEnabled comes before the two logistic
					// options here, even though it was bound after them.
					options.Add(autosaveInterval);
					options.Add(autosaveSlots);
					options.Add(autoWhEnabled);
					options.Add(logisticRequestsEnabled);
					options.Add(logisticRequestPriority);
					options.Add(skipIntro);
					options.Add(analyticsEnabled);
					options.Add(slowGameOnAuctions);
					options.Add(autoSendToWarehouse);
					options.Add(autoWaitTillFull);

					break;
				case OptionCategory.Controls:
					PercentageOptionUI zoomSpeed = Create<PercentageOptionUI>(OptionType.Percentage);
					// The zoom slider runs from 0.1 to 2 in steps of 0.05.
					InitializeOption(zoomSpeed, config.zoomSpeedOption.name, () => GameOptions.zoomSpeed, value => GameOptions.zoomSpeed = (float) value, config.zoomSpeedOption.description).SetSliderProps(0.1f, 2f, 0.05f);

					EnumOptionUI invertedMousePanning = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI edgeScrolling = Create<EnumOptionUI>(OptionType.Enum);
					PercentageOptionUI edgeScrollingSpeed = Create<PercentageOptionUI>(OptionType.Percentage);
					EnumOptionUI mouseBuildingRotation = Create<EnumOptionUI>(OptionType.Enum);
					PercentageOptionUI flybySensitivity = Create<PercentageOptionUI>(OptionType.Percentage);
					PercentageOptionUI flybyMovementSpeed = Create<PercentageOptionUI>(OptionType.Percentage);

					// The OnOffSetting value is cast to int for the widget, and the setter casts
					// the index back, so member values act as label indices.
					invertedMousePanning.Initialize(() => (int) GameOptions.mousePanningInvert, val => GameOptions.mousePanningInvert = (OnOffSetting) val, config.invertedMousePanningOption.name);
					invertedMousePanning.SetEnumValues(yesNoValues);
					RegisterDescription(invertedMousePanning, new GameOptionDescriptionModel(config.invertedMousePanningOption.name, config.invertedMousePanningOption.description));

					edgeScrolling.Initialize(() => (int) GameOptions.allowEdgeScroll, val => GameOptions.allowEdgeScroll = (OnOffSetting) val, config.edgeScrollOption.name);
					edgeScrolling.SetEnumValues(yesNoValues);
					RegisterDescription(edgeScrolling, new GameOptionDescriptionModel(config.edgeScrollOption.name, config.edgeScrollOption.description));

					edgeScrollingSpeed.Initialize(() => GameOptions.edgeScrollingSpeed, value => GameOptions.edgeScrollingSpeed = (float) value, config.edgeScrollingSpeedOption.name);
					// Edge scrolling speed can reach 0 and goes up to 3. The widget stays
					// independent of the edgeScrolling on/off choice above.
					edgeScrollingSpeed.SetSliderProps(0f, 3f, 0.05f);
					RegisterDescription(edgeScrollingSpeed, new GameOptionDescriptionModel(config.edgeScrollingSpeedOption.name, config.edgeScrollingSpeedOption.description));

					mouseBuildingRotation.Initialize(() => GameOptions.mouseBuildingRotation ? 1 : 0, val => GameOptions.mouseBuildingRotation = (int) val == 1, config.mouseBuildingRotationOption.name);
					mouseBuildingRotation.SetEnumValues(yesNoValues);
					RegisterDescription(mouseBuildingRotation, new GameOptionDescriptionModel(config.mouseBuildingRotationOption.name, config.mouseBuildingRotationOption.description));

					flybySensitivity.Initialize(() => GameOptions.flybySensitivity, value => GameOptions.flybySensitivity = (float) value, config.flybySensitivityOption.name);
					// Flyby sensitivity spans 0 to 5 in steps of 0.05.
					flybySensitivity.SetSliderProps(0f, 5f, 0.05f);
					RegisterDescription(flybySensitivity, new GameOptionDescriptionModel(config.flybySensitivityOption.name, config.flybySensitivityOption.description));

					flybyMovementSpeed.Initialize(() => GameOptions.flybyMovementSpeed, value => GameOptions.flybyMovementSpeed = (float) value, config.flybyMovementSpeedOption.name);
					// Flyby movement speed starts at 0.05 rather than 0, so the slider cannot set
					// it to zero.
					flybyMovementSpeed.SetSliderProps(0.05f, 3f, 0.05f);
					RegisterDescription(flybyMovementSpeed, new GameOptionDescriptionModel(config.flybyMovementSpeedOption.name, config.flybyMovementSpeedOption.description));

					options.Add(invertedMousePanning);
					options.Add(edgeScrolling);
					options.Add(edgeScrollingSpeed);
					options.Add(mouseBuildingRotation);
					options.Add(flybySensitivity);
					options.Add(flybyMovementSpeed);

					break;
				case OptionCategory.Audio:
					// The volume widgets use the DynamicPercentage type, and each slider spans 0
					// to 1 in steps of 0.05.
					DynamicPercentageOptionUI masterVolume = Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
					DynamicPercentageOptionUI effectsVolume = Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
					DynamicPercentageOptionUI musicVolume = Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
					DynamicPercentageOptionUI ambientVolume = Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
					DynamicPercentageOptionUI uiVolume = Create<DynamicPercentageOptionUI>(OptionType.DynamicPercentage);
					EnumOptionUI nonFocusedAudio = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI alertsAudio = Create<EnumOptionUI>(OptionType.Enum);

					// The setter receives the slider value, named scale here, and stores it as a
					// float.
					masterVolume.Initialize(() => GameOptions.soundMasterVolume, scale => GameOptions.soundMasterVolume = (float) scale, config.masterVolumeOption.name);
					masterVolume.SetSliderProps(0f, 1f, 0.05f);
					RegisterDescription(masterVolume, new GameOptionDescriptionModel(config.masterVolumeOption.name, config.masterVolumeOption.description));

					effectsVolume.Initialize(() => GameOptions.soundEffectsValue, scale => GameOptions.soundEffectsValue = (float) scale, config.effectsVolumeOption.name);
					effectsVolume.SetSliderProps(0f, 1f, 0.05f);
					RegisterDescription(effectsVolume, new GameOptionDescriptionModel(config.effectsVolumeOption.name, config.effectsVolumeOption.description));

					ambientVolume.Initialize(() => GameOptions.soundAmbianceVolume, scale => GameOptions.soundAmbianceVolume = (float) scale, config.ambientVolumeOption.name);
					ambientVolume.SetSliderProps(0f, 1f, 0.05f);
					RegisterDescription(ambientVolume, new GameOptionDescriptionModel(config.ambientVolumeOption.name, config.ambientVolumeOption.description));

					musicVolume.Initialize(() => GameOptions.soundMusicVolume, scale => GameOptions.soundMusicVolume = (float) scale, config.musicVolumeOption.name);
					musicVolume.SetSliderProps(0f, 1f, 0.05f);
					RegisterDescription(musicVolume, new GameOptionDescriptionModel(config.musicVolumeOption.name, config.musicVolumeOption.description));

					uiVolume.Initialize(() => GameOptions.soundUiVolume, scale => GameOptions.soundUiVolume = (float) scale, config.uiVolumeOption.name);
					uiVolume.SetSliderProps(0f, 1f, 0.05f);
					RegisterDescription(uiVolume, new GameOptionDescriptionModel(config.uiVolumeOption.name, config.uiVolumeOption.description));

					// The stored OnOffSetting is passed straight to the widget, and the setter
					// casts the value back.
					nonFocusedAudio.Initialize(() => GameOptions.nonFocusedAudio, v => GameOptions.nonFocusedAudio = (OnOffSetting) v, config.nonFocusedAudioOption.name);
					nonFocusedAudio.SetEnumValues(yesNoValues);
					RegisterDescription(nonFocusedAudio, new GameOptionDescriptionModel(config.nonFocusedAudioOption.name, config.nonFocusedAudioOption.description));

					alertsAudio.Initialize(() => GameOptions.alertsAudio, v => GameOptions.alertsAudio = (OnOffSetting) v, config.alertsAudioOption.name);
					alertsAudio.SetEnumValues(yesNoValues);
					RegisterDescription(alertsAudio, new GameOptionDescriptionModel(config.alertsAudioOption.name, config.alertsAudioOption.description));

					// Music is added before ambient here, although ambient was bound first, so
					// this block sets their order.
					options.Add(masterVolume);
					options.Add(effectsVolume);
					options.Add(musicVolume);
					options.Add(ambientVolume);
					options.Add(uiVolume);
					options.Add(nonFocusedAudio);
					options.Add(alertsAudio);

					break;
				case OptionCategory.Graphics:
					EnumOptionUI fullscreen = Create<EnumOptionUI>(OptionType.Enum);
					// This widget is created now, but it is bound only after the resolutions field
					// has been filled further down.
					EnumOptionUI resolution = Create<EnumOptionUI>(OptionType.Enum);

					EnumOptionUI colorGrading = Create<EnumOptionUI>(OptionType.Enum);
					// colorGrading is stored as a plain int and is used directly as the index into
					// its labels.
					InitializeOption(colorGrading, config.colorGradingOption.name, () => GameOptions.colorGrading, value => GameOptions.colorGrading = (int) value, config.colorGradingOption.description).SetEnumValues(config.colorGradingOption.values);

					// The theme choice is built only outside a game, just as the language choice
					// is.
					if (!ManagerBehaviour<MainMenu>.instance.isIngame) {
						// The getter finds the current theme's position in loadedThemes, and the
						// setter picks the theme at the chosen position. The labels on the next
						// line come from that same list, so the positions line up.
						EnumOptionUI theme = InitializeOption(Create<EnumOptionUI>(OptionType.Enum), config.themeOption.name, () => GameOptions.loadedThemes.IndexOf(GameOptions.theme), value => GameOptions.theme = GameOptions.loadedThemes[(int) value], config.themeOption.description);
						theme.SetEnumValues(GameOptions.loadedThemes.Select(x => x.displayName).ToArray());
					}

					// cameraParticles is added to options through the helper, before the Add block
					// below, so it and colorGrading come ahead of resolution in the list.
					EnumOptionUI cameraParticles = Create<EnumOptionUI>(OptionType.Enum);
					InitializeOption(cameraParticles, config.cameraParticlesOption.name, () => GameOptions.cameraParticles ? 1 : 0, value => GameOptions.cameraParticles = (int) value == 1, config.cameraParticlesOption.description).SetEnumValues(yesNoValues);

					EnumOptionUI shadowFiltering = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI shadowResolution = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI shadowDistance = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI anisoFiltering = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI aaFiltering = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI vSync = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI ambientOcclusion = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI bloom = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI vignette = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI clouds = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI fogQuality = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI sharpen = Create<EnumOptionUI>(OptionType.Enum);
					EnumOptionUI dof = Create<EnumOptionUI>(OptionType.Enum);
					
					// Width and height are copied out of each Unity Resolution, and Distinct
					// removes pairs that differed only in refresh rate. For example, 1920x1080 at
					// 60 Hz and at 144 Hz become one entry. Distinct keeps the first occurrence,
					// so the order of Screen.resolutions is kept.
					this.resolutions = Screen.resolutions.Select(res => new Vector2Int(res.width, res.height)).Distinct().ToArray();

					resolution.Initialize(
						() => Vector2IntIndexOf(this.resolutions, GameOptions.screenResolutionWidth, GameOptions.screenResolutionHeight),
						res => {
							// The setter looks up the pair at the chosen index and writes height,
							// then width, into GameOptions.
							Vector2Int selected = this.resolutions[(int) res];
							GameOptions.screenResolutionHeight = selected.y;
							GameOptions.screenResolutionWidth = selected.x;
						}, config.resolutionOption.name);
					// The labels are built from the same array in the same order, so label i, such
					// as "1920x1080", names resolutions[i].
					resolution.SetEnumValues(this.resolutions.Select<Vector2Int, string>(res => $"{res.x}x{res.y}").ToArray());
					resolution.DisableDots();
					// The third argument, true, sits in the position that the string overload of
					// InitializeOption fills with performanceWarning. The same flag is set on
					// shadow resolution, shadow distance, vSync, ambient occlusion, fog and depth
					// of field.
					RegisterDescription(resolution, new GameOptionDescriptionModel(config.resolutionOption.name, config.resolutionOption.description, true));

					string[] fullscreenValues = config.fullscreenOption.values;
					// FullScreenSetting is cast to int for the widget and back on set, so its
					// member values index config.fullscreenOption.values.
					fullscreen.Initialize(() => (int) GameOptions.fullScreen, val => GameOptions.fullScreen = (FullScreenSetting) val, config.fullscreenOption.name);
					fullscreen.SetEnumValues(fullscreenValues);
					RegisterDescription(fullscreen, new GameOptionDescriptionModel(config.fullscreenOption.name, config.fullscreenOption.description));

					string[] shadowFilteringValues = config.shadowFilteringOption.values;
					shadowFiltering.Initialize(() => GameOptions.shadowSetting, val => GameOptions.shadowSetting = (ShadowSetting) val, config.shadowFilteringOption.name);
					shadowFiltering.SetEnumValues(shadowFilteringValues);
					RegisterDescription(shadowFiltering, new GameOptionDescriptionModel(config.shadowFilteringOption.name, config.shadowFilteringOption.description));

					string[] shadowQualityValues = config.shadowQualityOption.values;
					shadowResolution.Initialize(() => GameOptions.shadowResolutionSetting, val => GameOptions.shadowResolutionSetting = (ShadowResolutionSetting) val, config.shadowQualityOption.name);
					shadowResolution.SetEnumValues(shadowQualityValues);
					RegisterDescription(shadowResolution, new GameOptionDescriptionModel(config.shadowQualityOption.name, config.shadowQualityOption.description, true));

					string[] shadowDistanceValues = config.shadowDistanceOption.values;
					// This works like the autosave interval, through the static float table. For
					// example, choosing index 4 stores 0.75f, and a stored 0.15f shows as index 0.
					shadowDistance.Initialize(() => Array.IndexOf(GameOptionsUI.shadowDistanceValues, GameOptions.shadowDistance), val => GameOptions.shadowDistance = GameOptionsUI.shadowDistanceValues[(int) val], config.shadowDistanceOption.name);
					shadowDistance.SetEnumValues(shadowDistanceValues);
					RegisterDescription(shadowDistance, new GameOptionDescriptionModel(config.shadowDistanceOption.name, config.shadowDistanceOption.description, true));

					string[] anisoValues = config.anisoOption.values;
					anisoFiltering.Initialize(() => GameOptions.anisoSetting, val => GameOptions.anisoSetting = (AnisoSetting) val, config.anisoOption.name);
					anisoFiltering.SetEnumValues(anisoValues);
					RegisterDescription(anisoFiltering, new GameOptionDescriptionModel(config.anisoOption.name, config.anisoOption.description));

					string[] aaValues = config.aaOption.values;
					aaFiltering.Initialize(() => GameOptions.aaSetting, val => GameOptions.aaSetting = (AntiAliasingSetting) val, config.aaOption.name);
					aaFiltering.SetEnumValues(aaValues);
					RegisterDescription(aaFiltering, new GameOptionDescriptionModel(config.aaOption.name, config.aaOption.description));

					vSync.Initialize(() => GameOptions.vSyncSetting, val => GameOptions.vSyncSetting = (OnOffSetting) val, config.vsyncOption.name);
					vSync.SetEnumValues(yesNoValues);
					RegisterDescription(vSync, new GameOptionDescriptionModel(config.vsyncOption.name, config.vsyncOption.description, true));

					ambientOcclusion.Initialize(() => GameOptions.ambientOcclusionSetting, val => GameOptions.ambientOcclusionSetting = (OnOffSetting) val, config.aoOption.name);
					ambientOcclusion.SetEnumValues(yesNoValues);
					RegisterDescription(ambientOcclusion, new GameOptionDescriptionModel(config.aoOption.name, config.aoOption.description, true));

					bloom.Initialize(() => GameOptions.bloomSetting, val => GameOptions.bloomSetting = (OnOffSetting) val, config.bloomOption.name);
					bloom.SetEnumValues(yesNoValues);
					RegisterDescription(bloom, new GameOptionDescriptionModel(config.bloomOption.name, config.bloomOption.description));

					vignette.Initialize(() => GameOptions.vignetteSetting, val => GameOptions.vignetteSetting = (OnOffSetting) val, config.vignetteOption.name);
					vignette.SetEnumValues(yesNoValues);
					RegisterDescription(vignette, new GameOptionDescriptionModel(config.vignetteOption.name, config.vignetteOption.description));

					clouds.Initialize(() => GameOptions.cloudsSetting, val => GameOptions.cloudsSetting = (OnOffSetting) val, config.cloudsOption.name);
					clouds.SetEnumValues(yesNoValues);
					RegisterDescription(clouds, new GameOptionDescriptionModel(config.cloudsOption.name, config.cloudsOption.description));

					string[] fogValues = config.fogOption.values;
					fogQuality.Initialize(() => GameOptions.fogQuality, val => GameOptions.fogQuality = (FogQuality) val, config.fogOption.name);
					fogQuality.SetEnumValues(fogValues);
					RegisterDescription(fogQuality, new GameOptionDescriptionModel(config.fogOption.name, config.fogOption.description, true));

					string[] sharpenQuality =  config.sharpenOption.values;
					// SharpenAmount member values act directly as indices into
					// config.sharpenOption.values.
					sharpen.Initialize(() => GameOptions.sharpenAmount, val => GameOptions.sharpenAmount = (SharpenAmount) val, config.sharpenOption.name);
					sharpen.SetEnumValues(sharpenQuality);
					RegisterDescription(sharpen, new GameOptionDescriptionModel(config.sharpenOption.name, config.sharpenOption.description));
					
					// Depth of field is stored as a bool, with true shown as index 1 and only
					// index 1 stored as true.
					dof.Initialize(() => GameOptions.depthOfField ? 1 : 0, val => GameOptions.depthOfField = (int) val == 1, config.dofOption.name);
					dof.SetEnumValues(yesNoValues);
					RegisterDescription(dof, new GameOptionDescriptionModel(config.dofOption.name, config.dofOption.description, true));

					// resolution and fullscreen come first in this block but after colorGrading,
					// theme and cameraParticles in options, because those three were added earlier
					// through the helper.
					options.Add(resolution);
					options.Add(fullscreen);
					options.Add(shadowFiltering);
					options.Add(shadowResolution);
					options.Add(shadowDistance);
					options.Add(anisoFiltering);
					options.Add(aaFiltering);
					options.Add(vSync);
					options.Add(ambientOcclusion);
					options.Add(bloom);
					options.Add(vignette);
					options.Add(clouds);
					options.Add(fogQuality);
					options.Add(sharpen);
					options.Add(dof);
					
					break;
			}
		}

		/// <summary>
		/// The order matters. The base sync runs first, then GameOptions.Apply, then SyncLogicToUI
		/// reads the values back, so the widgets are refreshed after Apply has run.
		/// </summary>
		public override void SyncUIToLogic() {
			base.SyncUIToLogic();
			GameOptions.Apply();
			base.SyncLogicToUI();
		}

		/// <summary>
		/// Picks the PlayerPrefs key list for this category, deletes each key, then refreshes the
		/// widgets before calling GameOptions.Apply. That is the reverse of the order used in
		/// SyncUIToLogic.
		/// </summary>
		public void SetDefault() {
			// Starts as an empty array, so a category matching no case leads to no deletions,
			// while the refresh and Apply still run.
			string[] array = new string[0];
			switch (this.category) {
				case OptionCategory.Gameplay:
					array = GameOptions.gameplayPlayerPrefFields;
					break;
				case OptionCategory.Controls:
					array = GameOptions.controlsPlayerPrefFields;
					break;
				case OptionCategory.Audio:
					array = GameOptions.audioPlayerPrefFields;
					break;
				case OptionCategory.Graphics:
					array = GameOptions.graphicsPlayerPrefFields;
					break;
				case OptionCategory.Interface:
					array = GameOptions.interfacePlayerPrefFields;
					break;
			}

			foreach (string key in array) {
				// PlayerPrefs.DeleteKey does nothing for a key that is not stored, so missing keys
				// cause no error.
				PlayerPrefs.DeleteKey(key);
			}

			this.SyncLogicToUI();
			GameOptions.Apply();
		}
	}
}
