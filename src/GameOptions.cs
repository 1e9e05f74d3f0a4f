/*
 * Persists the player's settings in Unity PlayerPrefs, one key per property: each getter reads its
 * key with a built-in default, and each setter writes the key straight back without changing any
 * engine state itself. Several enum options are stored as ints and turned into Unity values by
 * indexing the private mapping arrays at the bottom, so a stored int must stay inside its array's
 * bounds. Apply saves PlayerPrefs to storage and pushes shadow, anisotropic filtering, vsync and
 * shadow-resolution values into QualitySettings. It then applies the screen resolution, master
 * volume and language before raising GameOptionsApplied. The theme and screen-resolution getters
 * also consult loaded game assets and the display's supported resolutions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public static class GameOptions
	{
		/// <summary>
		/// Until a name is saved, the getter returns the default "My Corporation"; the setter
		/// stores whatever string it is given.
		/// </summary>
		public static string playerName
		{
			get
			{
				return PlayerPrefs.GetString("GameOptions_PlayerName", "My Corporation");
			}
			set
			{
				PlayerPrefs.SetString("GameOptions_PlayerName", value);
			}
		}

		public static int playerColorIndex
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_ColorIndex", 0);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_ColorIndex", value);
			}
		}

		/// <summary>
		/// Enum options are stored as their int value, and the cast in the getter does not check
		/// that the stored int names a defined member, so an out-of-range int comes back as an
		/// undefined enum value.
		/// </summary>
		public static AntiAliasingSetting aaSetting
		{
			get
			{
				return (AntiAliasingSetting)PlayerPrefs.GetInt("GameOptions_AASetting", 1);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_AASetting", (int)value);
			}
		}

		public static OnOffSetting allowEdgeScroll
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_EdgeScroll", (int)OnOffSetting.ON);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_EdgeScroll", (int)value);
			}
		}

		/// <summary>
		/// Bool view over the same "GameOptions_EdgeScroll" key as allowEdgeScroll: it is true only
		/// when the stored value is OnOffSetting.ON, and writing maps true/false to ON/OFF, so the
		/// two properties always agree.
		/// </summary>
		public static bool AllowEdgeScroll
		{
			get
			{
				return allowEdgeScroll == OnOffSetting.ON;
			}
			set
			{
				allowEdgeScroll = (value ? OnOffSetting.ON : OnOffSetting.OFF);
			}
		}

		public static OnOffSetting ambientOcclusionSetting
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_AOSetting", (int)OnOffSetting.ON);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_AOSetting", (int)value);
			}
		}

		/// <summary>
		/// Stored as 1 or 0; the getter treats only 1 as true, so any other stored int reads as
		/// disabled.
		/// </summary>
		public static bool analyticsEnabled
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_EnableAnalytics", 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_EnableAnalytics", value ? 1 : 0);
			}
		}

		public static AnisoSetting anisoSetting
		{
			get
			{
				return (AnisoSetting)PlayerPrefs.GetInt("GameOptions_AnisoSetting", 2);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_AnisoSetting", (int)value);
			}
		}

		/// <summary>
		/// Float with a default of 1800 when nothing is stored; no range is enforced on read or
		/// write.
		/// </summary>
		public static float autosaveInterval
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_AutosaveInteval", 1800f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_AutosaveInteval", value);
			}
		}

		public static int autosaveSlots
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_AutosaveSlots", 3);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_AutosaveSlots", value);
			}
		}

		/// <summary>
		/// Unlike the == 1 checks on the other bool options, this getter treats any non-zero int as
		/// true; the default of 0 keeps it off until set.
		/// </summary>
		public static bool logisticRequestsEnabled
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_LogisticRequestsEnabled", 0) != 0;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_LogisticRequestsEnabled", value ? 1 : 0);
			}
		}

		public static TransportPriority transportPriority
		{
			get
			{
				return (TransportPriority)PlayerPrefs.GetInt("GameOptions_TransportPriority", 4);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_TransportPriority", (int)value);
			}
		}

		public static bool autoWhEnabled
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_AutoWH", 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_AutoWH", value ? 1 : 0);
			}
		}

		public static OnOffSetting bloomSetting
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_BloomSetting", (int)OnOffSetting.ON);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_BloomSetting", (int)value);
			}
		}

		public static bool cameraParticles
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_CameraParticles", 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_CameraParticles", value ? 1 : 0);
			}
		}

		public static OnOffSetting cloudsSetting
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_Clouds", (int)OnOffSetting.ON);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_Clouds", (int)value);
			}
		}

		/// <summary>
		/// Index into colorGradingSettingMapping, read by colorTemperature; the setter accepts any
		/// int, but only 0 to 3 can be looked up without IndexOutOfRangeException.
		/// </summary>
		public static int colorGrading
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_ColorGrading", 2);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_ColorGrading", value);
			}
		}

		/// <summary>
		/// Read-only value derived by indexing colorGradingSettingMapping with colorGrading: the
		/// default index 2 gives -13, and index 0 gives 0.
		/// </summary>
		public static float colorTemperature
		{
			get
			{
				return GameOptions.colorGradingSettingMapping[GameOptions.colorGrading];
			}
		}

		public static FogQuality fogQuality
		{
			get
			{
				return (FogQuality)PlayerPrefs.GetInt("GameOptions_FogQuality", 2);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_FogQuality", (int)value);
			}
		}

		public static SharpenAmount sharpenAmount
		{
			get
			{
				return (SharpenAmount)PlayerPrefs.GetInt("GameOptions_Sharpen", 2);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_Sharpen", (int)value);
			}
		}

		public static bool depthOfField
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_DoF", 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_DoF", value ? 1 : 0);
			}
		}

		/// <summary>
		/// Built on first access and cached in _loadedThemes from then on; this class never clears
		/// the cache, so the list is not rebuilt.
		/// </summary>
		public static List<Theme> loadedThemes
		{
			get
			{
				if (GameOptions._loadedThemes == null)
				{
					GameOptions._loadedThemes = new List<Theme>();
					GameData.instance.GetAssets<Theme>(GameOptions._loadedThemes);
					List<Theme> loadedThemes = GameOptions._loadedThemes;
					// Sorts in place by ascending uiOrder, so themes with uiOrder 2, 0, 1 end up
					// ordered 0, 1, 2; List.Sort is unstable, so themes sharing a uiOrder may come
					// out in either order.
					loadedThemes.Sort((Theme x, Theme y) => x.uiOrder.CompareTo(y.uiOrder));
				}
				return GameOptions._loadedThemes;
			}
		}

		/// <summary>
		/// Resolution order: a forced theme from an active tutorial, then the theme whose name is
		/// saved, then the first Theme asset GameData lists; when no themes are loaded, it logs an
		/// error and returns null, so callers must handle null.
		/// </summary>
		public static Theme theme
		{
			get
			{
				TutorialManager tutorialManager = ManagerBehaviour<TutorialManager>.instance;
				bool tutorialActive;
				// Unity's bool conversion is false for a missing or destroyed manager, so
				// isTutorialActive is read only on a live object.
				if (tutorialManager)
				{
					tutorialActive = tutorialManager && tutorialManager.isTutorialActive;
				}
				else
				{
					tutorialActive = false;
				}
				if (tutorialActive && tutorialManager.forceTheme)
				{
					return tutorialManager.forceTheme;
				}
				if (GameOptions.loadedThemes.Count == 0)
				{
					Debug.LogError("No themes found in the GDB!");
					return null;
				}
				string themeName = PlayerPrefs.GetString("GameOptions_Theme", string.Empty);
				Theme asset = GameData.instance.GetAsset<Theme>(themeName);
				// When the saved name finds no asset, this falls back to the first entry of
				// GameData's read-only Theme list rather than the uiOrder-sorted loadedThemes;
				// First throws if that list is empty.
				if (asset == null)
				{
					asset = Enumerable.First<Theme>(Enumerable.Cast<Theme>(GameData.instance.GetAssetsRO(typeof(Theme))));
				}
				return asset;
			}
			set
			{
				// Only the theme's name is saved, so value must be non-null; the getter finds the
				// theme again by that name.
				PlayerPrefs.SetString("GameOptions_Theme", value.name);
			}
		}

		public static HelpType helpType
		{
			get
			{
				return (HelpType)PlayerPrefs.GetInt("GameOptions_HelpType", 2);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_HelpType", (int)value);
			}
		}

		public static CurrencyFormat currencyFormat
		{
			get
			{
				return (CurrencyFormat)PlayerPrefs.GetInt("GameOptions_CurrencyFormat", 1);
			}
			set
			{
				// Mathf.Min caps the stored int at 1, so any larger value is saved as 1, while
				// negative values pass through unchanged.
				PlayerPrefs.SetInt("GameOptions_CurrencyFormat", Mathf.Min((int)value, 1));
			}
		}

		public static bool demolishConfirmation
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_DemolishConfirmation", 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_DemolishConfirmation", value ? 1 : 0);
			}
		}

		public static float edgeScrollingSpeed
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_EdgeScrollingSpeed", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_EdgeScrollingSpeed", value);
			}
		}

		public static float flybyMovementSpeed
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_FlybyMovementSpeed", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_FlybyMovementSpeed", value);
			}
		}

		public static float flybySensitivity
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_FlybySensitivity", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_FlybySensitivity", value);
			}
		}

		public static bool slowGameOnAuctions
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_SlowGameOnAuctions", 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_SlowGameOnAuctions", value ? 1 : 0);
			}
		}

		public static FullScreenSetting fullScreen
		{
			get
			{
				return (FullScreenSetting)PlayerPrefs.GetInt("GameOptions_FullScreen", 1);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_FullScreen", (int)value);
			}
		}

		/// <summary>
		/// The fallback code is the current I18n language's keycode, or "en-US" when that is
		/// missing or empty; it is used only while no language code has been saved.
		/// </summary>
		public static Language language
		{
			get
			{
				string defaultLanguageCode = I18n.instance.currentLanguage != null ? I18n.instance.currentLanguage.keycode : null;
				if (string.IsNullOrEmpty(defaultLanguageCode))
				{
					defaultLanguageCode = "en-US";
				}
				string languageCode = PlayerPrefs.GetString("GameOptions_Language", defaultLanguageCode);
				// Matches the stored code against I18n.GetLanguages() by exact keycode and returns
				// null when nothing matches; Apply passes this result straight to
				// I18n.LoadLanguage.
				return Enumerable.FirstOrDefault<Language>(I18n.GetLanguages(), (Language x) => x.keycode == languageCode);
			}
			set
			{
				// Stores only the keycode, so value must be non-null.
				PlayerPrefs.SetString("GameOptions_Language", value.keycode);
			}
		}

		public static bool mouseBuildingRotation
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_MouseBuildingRotation", 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_MouseBuildingRotation", value ? 1 : 0);
			}
		}

		public static OnOffSetting mousePanningInvert
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_MousePanInvert", (int)OnOffSetting.OFF);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_MousePanInvert", (int)value);
			}
		}

		/// <summary>
		/// Validation runs first and may rewrite both stored dimensions, so reading the height can
		/// change the saved width too; the default is the height of the last entry in
		/// Screen.resolutions, and Last throws if that array is empty.
		/// </summary>
		public static int screenResolutionHeight
		{
			get
			{
				GameOptions.ValidateScreenResolution();
				return PlayerPrefs.GetInt("GameOptions_ScreenHeight", Enumerable.Last<Resolution>(Screen.resolutions).height);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_ScreenHeight", value);
			}
		}

		/// <summary>
		/// Mirrors screenResolutionHeight, including the validation step that may rewrite both
		/// keys.
		/// </summary>
		public static int screenResolutionWidth
		{
			get
			{
				GameOptions.ValidateScreenResolution();
				return PlayerPrefs.GetInt("GameOptions_ScreenWidth", Enumerable.Last<Resolution>(Screen.resolutions).width);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_ScreenWidth", value);
			}
		}

		public static float shadowDistance
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_ShadowDistance", 750f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_ShadowDistance", value);
			}
		}

		/// <summary>
		/// Uses the same shadowSettingMapping lookup as Apply; for example, the default
		/// shadowSetting 1 maps to ShadowQuality.HardOnly.
		/// </summary>
		public static ShadowQuality shadowQualityUnitySetting
		{
			get
			{
				return GameOptions.shadowSettingMapping[(int)GameOptions.shadowSetting];
			}
		}

		public static ShadowResolutionSetting shadowResolutionSetting
		{
			get
			{
				return (ShadowResolutionSetting)PlayerPrefs.GetInt("GameOptions_ShadowResolutionSetting", 1);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_ShadowResolutionSetting", (int)value);
			}
		}

		public static ShadowSetting shadowSetting
		{
			get
			{
				return (ShadowSetting)PlayerPrefs.GetInt("GameOptions_ShadowSetting", 1);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_ShadowSetting", (int)value);
			}
		}

		public static OnOffSetting showExpensePopups
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_ShowExpensePopups", (int)OnOffSetting.ON);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_ShowExpensePopups", (int)value);
			}
		}

		public static OnOffSetting showIncomePopups
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_ShowIncomePopups", (int)OnOffSetting.ON);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_ShowIncomePopups", (int)value);
			}
		}

		public static bool skipIntro
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_SkipIntro", 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_SkipIntro", value ? 1 : 0);
			}
		}

		public static float soundEffectsValue
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_SoundEffectsVolume", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_SoundEffectsVolume", value);
			}
		}

		public static float soundAmbianceVolume
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_SoundAmbianceVolume", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_SoundAmbianceVolume", value);
			}
		}

		/// <summary>
		/// The default of 0.6 differs from the 1.0 default of the other volume channels; Apply
		/// copies this value to AudioListener.volume.
		/// </summary>
		public static float soundMasterVolume
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_SoundMasterVolume", 0.6f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_SoundMasterVolume", value);
			}
		}

		public static float soundMusicVolume
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_MusicVolume", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_MusicVolume", value);
			}
		}

		public static float soundUiVolume
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_UiSoundVolume", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_UiSoundVolume", value);
			}
		}

		public static OnOffSetting alertsAudio
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_AlertsAudio", (int)OnOffSetting.ON);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_AlertsAudio", (int)value);
			}
		}

		public static OnOffSetting nonFocusedAudio
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_NonFocusedAudio", (int)OnOffSetting.OFF);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_NonFocusedAudio", (int)value);
			}
		}

		public static bool missingInputAlerts
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_MissingInputAlerts", 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_MissingInputAlerts", value ? 1 : 0);
			}
		}

		public static bool storageFullAlerts
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_StorageFullAlerts", 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_StorageFullAlerts", value ? 1 : 0);
			}
		}

		public static float uiScale
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_UIScale", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_UIScale", value);
			}
		}

		public static OnOffSetting vignetteSetting
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_VignetteSetting", (int)OnOffSetting.ON);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_VignetteSetting", (int)value);
			}
		}

		public static OnOffSetting vSyncSetting
		{
			get
			{
				return (OnOffSetting)PlayerPrefs.GetInt("GameOptions_VSyncSetting", (int)OnOffSetting.ON);
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_VSyncSetting", (int)value);
			}
		}

		public static float zoomSpeed
		{
			get
			{
				return PlayerPrefs.GetFloat("GameOptions_ZoomSpeed", 1f);
			}
			set
			{
				PlayerPrefs.SetFloat("GameOptions_ZoomSpeed", value);
			}
		}

		public static bool autoSendToShop
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_AutoSendToShop", 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_AutoSendToShop", value ? 1 : 0);
			}
		}

		public static bool autoWaitTillFull
		{
			get
			{
				return PlayerPrefs.GetInt("GameOptions_AutoWaitTilFull", 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("GameOptions_AutoWaitTilFull", value ? 1 : 0);
			}
		}

		/// <summary>
		/// Raised at the end of Apply, after the quality settings, resolution, volume and language
		/// have been updated, so handlers see the new state.
		/// </summary>
		public static event Action GameOptionsApplied;

		public static void Apply()
		{
			// Saving comes first, so the current PlayerPrefs are written even if a later step
			// throws.
			PlayerPrefs.Save();
			// Each mapping is indexed by the enum's int value, so an out-of-range stored setting
			// throws here, before any engine setting has changed.
			ShadowQuality shadows = GameOptions.shadowSettingMapping[(int)GameOptions.shadowSetting];
			AnisotropicFiltering anisotropicFiltering = GameOptions.anisoSettingMapping[(int)GameOptions.anisoSetting];
			int vSyncCount = GameOptions.vSyncSettingMapping[(int)GameOptions.vSyncSetting];
			ShadowResolution shadowResolution = GameOptions.shadowResolutionSettingMapping[(int)GameOptions.shadowResolutionSetting];
			// Unity's built-in scene fog is switched off on every Apply, whatever fogQuality
			// holds.
			RenderSettings.fog = false;
			// Each QualitySettings value is written only when it differs from the current one, so
			// unchanged settings are left untouched.
			if (QualitySettings.shadows != shadows)
			{
				QualitySettings.shadows = shadows;
			}
			if (QualitySettings.anisotropicFiltering != anisotropicFiltering)
			{
				QualitySettings.anisotropicFiltering = anisotropicFiltering;
			}
			if (QualitySettings.vSyncCount != vSyncCount)
			{
				QualitySettings.vSyncCount = vSyncCount;
			}
			if (QualitySettings.shadowResolution != shadowResolution)
			{
				QualitySettings.shadowResolution = shadowResolution;
			}
			// ApplyResolution does nothing when the screen already matches, so repeated Apply
			// calls do not reset the display mode each time.
			GameOptions.ApplyResolution();
			AudioListener.volume = GameOptions.soundMasterVolume;
			I18n.LoadLanguage(GameOptions.language, false);
			// Copying the event to a local before the null check means a handler removed between
			// the check and the call cannot cause a null invocation.
			Action gameOptionsApplied = GameOptions.GameOptionsApplied;
			if (gameOptionsApplied == null)
			{
				return;
			}
			gameOptionsApplied();
		}

		/// <summary>
		/// Calls Screen.SetResolution only when the width, height or full-screen mode differs from
		/// the stored settings; every read of the resolution properties here re-runs
		/// ValidateScreenResolution.
		/// </summary>
		public static void ApplyResolution()
		{
			if (Screen.width == GameOptions.screenResolutionWidth && Screen.height == GameOptions.screenResolutionHeight && Screen.fullScreenMode == GameOptions.fullScreenMapping[(int)GameOptions.fullScreen])
			{
				return;
			}
			Screen.SetResolution(GameOptions.screenResolutionWidth, GameOptions.screenResolutionHeight, GameOptions.fullScreenMapping[(int)GameOptions.fullScreen]);
		}

		/// <summary>
		/// Keeps the stored resolution among the sizes the display reports: when the saved
		/// width/height pair is not in Screen.resolutions, both keys are reset to the last listed
		/// entry.
		/// </summary>
		private static void ValidateScreenResolution()
		{
			// A missing key defaults to the current screen size, so on first run the check tests
			// the window's own size. For example, a saved 1280x720 that is absent from a list
			// ending in 1920x1080 is rewritten as 1920x1080.
			int savedWidth = PlayerPrefs.GetInt("GameOptions_ScreenWidth", Screen.width);
			int savedHeight = PlayerPrefs.GetInt("GameOptions_ScreenHeight", Screen.height);
			if (Screen.resolutions.Any((Resolution x) => x.width == savedWidth && x.height == savedHeight))
			{
				return;
			}
			Resolution lastResolution = Screen.resolutions.Last<Resolution>();
			GameOptions.screenResolutionWidth = lastResolution.width;
			GameOptions.screenResolutionHeight = lastResolution.height;
		}

		/// <summary>
		/// Cache behind loadedThemes; null means the list has not been built yet.
		/// </summary>
		private static List<Theme> _loadedThemes;

		/// <summary>
		/// Arrays of PlayerPrefs key names grouped into player, audio, controls, gameplay, graphics
		/// and interface sets; readonly fixes each array reference, not its elements.
		/// </summary>
		public static readonly string[] playerInfo = new string[]
		{
			"GameOptions_PlayerName",
			"GameOptions_ColorIndex"
		};

		public static readonly string[] audioPlayerPrefFields = new string[]
		{
			"GameOptions_MusicVolume",
			"GameOptions_SoundEffectsVolume",
			"GameOptions_SoundMasterVolume",
			"GameOptions_UiSoundVolume",
			"GameOptions_SoundAmbienceVolume"
		};

		public static readonly string[] controlsPlayerPrefFields = new string[]
		{
			"GameOptions_EdgeScroll",
			"GameOptions_EdgeScrollingSpeed",
			"GameOptions_FlybyMovementSpeed",
			"GameOptions_FlybySensitivity",
			"GameOptions_MouseBuildingRotation",
			"GameOptions_MousePanInvert",
			"GameOptions_ZoomSpeed"
		};

		public static readonly string[] gameplayPlayerPrefFields = new string[]
		{
			"GameOptions_AutoWH",
			"GameOptions_AutosaveInteval",
			"GameOptions_AutosaveSlots",
			"GameOptions_EnableAnalytics",
			"GameOptions_Language",
			"GameOptions_LogisticRequestsEnabled",
			"GameOptions_SkipIntro",
			"GameOptions_TransportPriority",
			"GameOptions_AutoSendToShop",
			"GameOptions_AutoWaitTilFull"
		};

		public static readonly string[] graphicsPlayerPrefFields = new string[]
		{
			"GameOptions_AASetting",
			"GameOptions_AOSetting",
			"GameOptions_AnisoSetting",
			"GameOptions_BloomSetting",
			"GameOptions_CameraParticles",
			"GameOptions_Clouds",
			"GameOptions_ColorGrading",
			"GameOptions_FogSetting",
			"GameOptions_FullScreen",
			"GameOptions_ScreenWidth",
			"GameOptions_ScreenHeight",
			"GameOptions_ShadowDistance",
			"GameOptions_ShadowResolutionSetting",
			"GameOptions_ShadowSetting",
			"GameOptions_Theme",
			"GameOptions_VSyncSetting",
			"GameOptions_VignetteSetting"
		};

		public static readonly string[] interfacePlayerPrefFields = new string[]
		{
			"GameOptions_CurrencyFormat",
			"GameOptions_DemolishConfirmation",
			"GameOptions_ShowExpensePopups",
			"GameOptions_ShowIncomePopups",
			"GameOptions_StorageFullAlerts",
			"GameOptions_MissingInputAlerts",
			"GameOptions_UIScale"
		};

		/// <summary>
		/// Indexed by (int)anisoSetting; the default of 2 selects ForceEnable.
		/// </summary>
		private static readonly AnisotropicFiltering[] anisoSettingMapping = new AnisotropicFiltering[]
		{
			AnisotropicFiltering.Disable,
			AnisotropicFiltering.Enable,
			AnisotropicFiltering.ForceEnable
		};

		/// <summary>
		/// Indexed by (int)fullScreen; the default of 1 selects FullScreenWindow.
		/// </summary>
		private static readonly FullScreenMode[] fullScreenMapping = new FullScreenMode[]
		{
			FullScreenMode.Windowed,
			FullScreenMode.FullScreenWindow,
			FullScreenMode.ExclusiveFullScreen
		};

		/// <summary>
		/// Indexed by (int)shadowResolutionSetting; the default of 1 selects
		/// ShadowResolution.Medium, and valid stored values are 0 to 3.
		/// </summary>
		private static readonly ShadowResolution[] shadowResolutionSettingMapping = new ShadowResolution[]
		{
			ShadowResolution.Low,
			ShadowResolution.Medium,
			ShadowResolution.High,
			ShadowResolution.VeryHigh
		};

		/// <summary>
		/// Shared by Apply and shadowQualityUnitySetting; valid stored shadowSetting values are 0
		/// to 2.
		/// </summary>
		private static readonly ShadowQuality[] shadowSettingMapping = new ShadowQuality[]
		{
			ShadowQuality.Disable,
			ShadowQuality.HardOnly,
			ShadowQuality.All
		};

		/// <summary>
		/// Four entries, so colorGrading must stay between 0 and 3.
		/// </summary>
		private static readonly float[] colorGradingSettingMapping = new float[]
		{
			0f,
			-30f,
			-13f,
			2f
		};

		/// <summary>
		/// Two entries indexed by (int)vSyncSetting, giving a QualitySettings.vSyncCount of 0 for
		/// index 0 and 1 for index 1.
		/// </summary>
		private static readonly int[] vSyncSettingMapping = new int[]
		{
			0,
			1
		};
	}
}
