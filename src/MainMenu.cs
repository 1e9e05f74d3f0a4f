/*
 * Runs the persistent main menu. It pauses and restores the game clock around showing its panel,
 * builds world and difficulty parameters for new, demo and tutorial games, stages them, and loads
 * the game scene. When the player leaves a game, it tears itself down and reloads the menu scene.
 * Two static fields carry state across that reload: returnedFromGame makes the next instance open
 * its panel in Awake, and executeOnMainMenuLoaded runs once in that instance's Start. Every quit
 * or leave action goes through the shared EasyDialog with texts from MainMenuDialogConfig and acts
 * only on confirmation.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine.Serialization;
using Steamworks;

namespace ProjectAutomata
{
  // Parent scene object for the main menu
  public class MainMenu : ManagerBehaviour<MainMenu>
  {
    // Returns true if this UI panel is active, false otherwise
    public static bool IsShown
    {
      // Null-safe static check, so callers can ask before any MainMenu exists; it is false when
      // there is no instance.
      get { return instance != null && ManagerBehaviour<MainMenu>.instance.isShown; }
    }

    /// <summary>
    /// NavigateTo uses each value as an index into mainNavigation.menu, so MOD_MANAGER needs at
    /// least six entries.
    /// </summary>
    public enum ViewId
    {
      GAME_MODES,
      MOD_MANAGER = 5,
    }

    /// <summary>
    /// Static so it outlives the destroyed instance; it is set when leaving a game and read by the
    /// next instance's Awake.
    /// </summary>
    private static bool returnedFromGame;

    /// <summary>
    /// Static callback set by the return-to-menu paths; the next instance invokes it once in Start
    /// and then clears it.
    /// </summary>
    private static Action<MainMenu> executeOnMainMenuLoaded;

    public GameObject mainMenuMainObject;
    public GameObject mainMenuWrappedObject;
    [FormerlySerializedAs("_mainNavigation")]
    public NavigationMenuUI mainNavigation;
    public NavigationMenuUI gameModesNavigation;

    public string gameSceneName = "game";
    public string mainMenuSceneName = "MainMenu";
    public SavegameUI savegameUi;

    public MainMenuDialogConfig dialogs;
    public EasyDialog dialog;

    public GameObject saveGameDialog;
    public DifficultyOptionsUI difficultyOptionsUI;

    public GameObject standardComposition;
    public GameObject tutorialComposition;
    public GameObject demoComposition;
    public List<Tutorial> tutorials;

    public InputButton toggleVersionButton;
    public InputButton deletePlayerPrefsButton;

    public bool showModsEnabledText = false;

    [Header( "DEBUG" )]
    public bool isIngame;
    /// <summary>
    /// Clock speed saved by Show while in game and written back by Hide.
    /// </summary>
    private float _timeScale;

    public bool displayVersion
    {
      get
      {
        // Builds that cannot hide the version (PUBLIC and EXPERIMENTAL release types) always show
        // it; the rest follow the ShowVersion pref, which defaults to 1 (shown).
        if ( !CanHideVersion( GameVersion.Get() ) )
        {
          return true;
        }
        return PlayerPrefs.GetInt( "ShowVersion", 1 ) == 1;
      }
    }

    public bool isActive
    {
      get { return mainMenuWrappedObject.activeInHierarchy; } // 'activeInHierarchy' should give the active state of the main menu as expected
    }

    public bool isShown
    {
      // Same check as isActive; activeInHierarchy is false when a parent is inactive, even if the
      // wrapped object itself is active.
      get { return mainMenuWrappedObject.activeInHierarchy; }
    }

    public string version
    {
      get
      {
        if ( GameParametersManager.instance != null )
        {
          // Example: a scoreModifier of 1.25 gives 125, so the text reads as the version followed
          // by " - 125%".
          var percent = Mathf.RoundToInt( GameParametersManager.instance.difficulty.scoreModifier * 100 );
          return $"{versionObject} - {percent}%";
        }
        return $"{versionObject}";
      }
    }

    public bool demo
    {
      get { return versionObject.demo; }
    }

    public bool isNotDemo
    {
      get { return !demo; }
    }

    public bool canSaveGame
    {
      // Saving is allowed only in game and never while a tutorial runs.
      get { return isIngame && ( !TutorialManager.instance || !TutorialManager.instance.isTutorialActive ); }
    }

    public bool hasAnySavegame
    {
      get { return SavegameStorage.GetAllSavegamePaths().Length > 0; }
    }

    public bool canContinueLastGame
    {
      // Continue is offered only outside a game, with at least one savegame on disk, and never in
      // a demo build.
      get { return ( hasAnySavegame && !isIngame && !GameVersion.Get().demo ); }
    }

    public bool areModsEnabled
    {
      // The null-conditional result is compared to true, so a missing ModLoader counts as no mods.
      get { return ModLoader.instance?.hasEnabledMods == true; }
    }

    public bool showModsEnabled
    {
      get { return showModsEnabledText && areModsEnabled && isIngame; }
    }


    private GameVersion versionObject
    {
      get { return GameVersion.Get(); }
    }

    public override void OnDestroy()
    {
      base.OnDestroy();
      // Calling Hide here puts the saved time scale back if the menu is destroyed while still
      // paused in game.
      Hide();
    }

    // Pause the game and activate the main menu UI.
    public void Show()
    {
      if ( isIngame )
      {
        // Saving the current scale first lets Hide restore whatever speed was running, not just 1.
        _timeScale = Time.timeScale;
        Time.timeScale = 0f;
        if ( !TutorialManager.instance || !ManagerBehaviour<TutorialManager>.instance.isTutorialActive )
        {
          // Edit modes are stopped when the menu opens, unless a tutorial is active.
          EditMode.StopEditModes();
        }
      }

      mainMenuWrappedObject.SetActive( true );
    }

    // De-pause the game and deactivate the menu UI.
    public void Hide()
    {
      if ( isIngame )
      {
        // reset pause value
        Time.timeScale = _timeScale;
      }

      // Any open confirm dialog and the save dialog close with the panel, so neither stays visible
      // behind it.
      mainMenuWrappedObject.SetActive( false );
      if ( dialog )
      {
        dialog.Close();
      }
      if ( saveGameDialog.activeSelf )
      {
        saveGameDialog.SetActive( false );
      }
    }

    public void SetVisible( bool visible )
    {
      if ( visible )
      {
        Show();
      }
      else
      {
        Hide();
      }
    }

    public void Toggle()
    {
      // activeSelf looks only at the wrapped object, so toggling works even when a parent is
      // inactive.
      var tmp = mainMenuWrappedObject.activeSelf;
      if ( tmp )
      {
        Hide();
      }
      else
      {
        Show();
      }
    }

    public void Awake()
    {
      // The main object survives scene loads, so the menu stays available after StartGameAsync
      // loads the game scene.
      DontDestroyOnLoad( mainMenuMainObject );
      // Resets the clock in case the previous scene left it paused.
      Time.timeScale = 1.0f;

      if ( returnedFromGame )
      {
        // Coming back from a game opens the menu panel at once.
        mainMenuWrappedObject.SetActive( true );
      }
    }

    private void Start()
    {
      if ( executeOnMainMenuLoaded != null )
      {
        // Runs the callback handed to the return-to-menu call against this new instance, then
        // clears it so it cannot run twice.
        executeOnMainMenuLoaded( this );
        executeOnMainMenuLoaded = null;
      }

      SoundManager.Instance.ClearSnapshots();
    }

    [ContextMenu( "Start game" )]
    public void StartGame()
    {
      MainMenuPopupController.RememberPlayedOnce();

      AnalyticsManager analyticsManager = ManagerBehaviour<AnalyticsManager>.instance;
      // The null-conditional call lets the game start without an analytics manager.
      analyticsManager?.StartingGame();

      StartCoroutine( StartGameAsync() );
    }

    IEnumerator StartGameAsync()
    {
      // Hide runs first so the clock is restored before the real-time waits and the scene load.
      Hide();
      MusicSoundManager.instance.Fadeout();
      // A real-time wait lets the music fade finish even if the time scale is zero.
      yield return new WaitForSecondsRealtime( MusicSoundManager.instance.fadeOutTime );

      var timer = new Stopwatch();

      timer.Start();
      // Unused assets are released before the game scene loads; both steps are timed and logged.
      yield return Resources.UnloadUnusedAssets();
      timer.Stop();
      Debug.LogFormat( "Freed up memory in {0:0.000} seconds.", timer.Elapsed.TotalSeconds );

      timer.Reset();
      timer.Start();
      yield return SceneManager.LoadSceneAsync( gameSceneName );
      timer.Stop();
      Debug.LogFormat( "Scene '{0}' loaded in {1:0.000} seconds.", gameSceneName, timer.Elapsed.TotalSeconds );

      // Set only after the scene has finished loading, so in-game checks stay false while it
      // loads.
      isIngame = true;
    }

    public void PrepareGame( WorldParameters worldParameters, DifficultyParameters difficultyParameters, WGUserSpecification specification,
      List<KeyValuePair<string, int>> customValues )
    {
      // Stages a generate-world source; StartGame must run after this to load the scene.
      var source = new WorldStartupParameters.WorldSourceGenerate( worldParameters, difficultyParameters, specification, customValues );
      WorldStartupParameters.Stage( source );
    }

    // Deprecated but kept here; mods may still use the method
    public void PrepareGame( WorldParameters worldParameters, DifficultyParameters difficultyParameters, List<KeyValuePair<string, int>> customValues )
    {
      // This older overload builds the user specification from the world composition alone.
      var source = new WorldStartupParameters.WorldSourceGenerate( worldParameters, difficultyParameters, new WGUserSpecification( worldParameters.composition ), customValues );
      WorldStartupParameters.Stage( source );
    }

    public void StartDemo( int difficulty )
    {
      WorldParameters worldParameters = new WorldParameters
      {
        aiCount = 1,
        composition = demoComposition,
        size = 256,
        lane = DriveLaneSide.RIGHT_HANDED,
        techTree = true,
        regions = true
      };

      // Bootstrap must run before GetDifficultyParameters reads the preset for the given
      // difficulty.
      difficultyOptionsUI.Bootstrap();
      DifficultyParameters difficultyParameters = difficultyOptionsUI.GetDifficultyParameters( difficulty );
      // No custom values are passed; the demo uses fixed settings of world size 256, one AI and
      // right-hand traffic.
      PrepareGame( worldParameters, difficultyParameters, null );
      StartGame();
    }

    public void StartTutorial( int tutorialIndex )
    {
      // An index outside tutorials throws ArgumentOutOfRangeException before anything is staged.
      Tutorial tutorial = tutorials[ tutorialIndex ];
      WorldParameters worldParameters = new WorldParameters
      {
        aiCount = tutorial.aiPlayerCount,
        composition = tutorialComposition,
        lane = DriveLaneSide.RIGHT_HANDED,
        regions = true,
        size = 256,
        techTree = tutorial.techTreeEnabled,
        tutorial = tutorial,
        tutorialEnabled = true
      };

      // Tutorial games use neutral multipliers of 1, with infinite money, terraforming and traffic
      // on.
      DifficultyParameters difficultyParameters = new DifficultyParameters
      {
        dispatch = 1f,
        infiniteMoney = true,
        pollutionIntensity = 1f,
        pollutionFalloff = 1f,
        prices = 1f,
        terraforming = true,
        traffic = true,
        upkeep = 1f,
      };

      PrepareGame( worldParameters, difficultyParameters, null );
      StartGame();
    }

    public void LoadLatestSave()
    {
      savegameUi.LoadLatestSavegame();
    }

    public void ReturnToMainMenu( Action<MainMenu> executeOnMainMenuLoaded )
    {
      var dialog = dialogs.exitToMainMenu;
      // The return starts only when the first option is confirmed; the second option closes the
      // dialog without action.
      this.dialog.Open(
        dialog.title,
        dialog.body,
        dialog.option1,
        dialog.option2,
        () => { StartCoroutine( ReturntoMainMenuAsync( executeOnMainMenuLoaded ) ); },
        () => { /* do nothing on cancel */ }
      );
    }

    public void ReturnToMainMenu()
    {
      // Returns without a callback for the new menu instance.
      ReturnToMainMenu( null );
    }

    private void Update()
    {
      if ( InputManager.GetButtonDown( toggleVersionButton ) )
      {
        if ( CanHideVersion( GameVersion.Get() ) )
        {
          // Flips the stored flag: when the version is shown this writes 0, hiding it;
          // non-hideable builds ignore the key.
          PlayerPrefs.SetInt( "ShowVersion", displayVersion ? 0 : 1 );
        }
      }
      if ( InputManager.GetButtonDown( deletePlayerPrefsButton ) )
      {
        // Deleting all prefs is offered only outside a game and needs confirmation; the cancel
        // action is null.
        if ( !isIngame )
        {
          dialog.Open( "Delete All Player Prefs", "Are you sure you want to delete all player prefs?", "Delete", "Cancel", () => PlayerPrefs.DeleteAll(), null );
        }
      }
    }

    private IEnumerator ReturntoMainMenuAsync( Action<MainMenu> executeOnMainMenuLoaded = null )
    {
      // Show may have paused the game, so the clock is reset before the real-time fade and the
      // reload.
      Time.timeScale = 1.0f;
      returnedFromGame = true;
      MainMenu.executeOnMainMenuLoaded = executeOnMainMenuLoaded;
      MusicSoundManager.instance.Fadeout();
      yield return new WaitForSecondsRealtime( MusicSoundManager.instance.fadeOutTime );
      // The statics set above outlive this object, so the MainMenu loaded with the menu scene
      // reopens its panel and runs the callback.
      Destroy( gameObject );
      SceneManager.LoadScene( mainMenuSceneName );
    }

    public void ReturnToMainMenuImmediately( Action<MainMenu> executeOnMainMenuLoaded = null )
    {
      // Same teardown as ReturntoMainMenuAsync, but without the dialog or the music fade.
      Time.timeScale = 1.0f;
      returnedFromGame = true;
      MainMenu.executeOnMainMenuLoaded = executeOnMainMenuLoaded;
      Destroy( gameObject );
      SceneManager.LoadScene( mainMenuSceneName );
    }

    public void Exit()
    {
      // The dialog texts differ depending on whether a game is running.
      var dialog = isIngame ? dialogs.exitToDesktopInGame : dialogs.exitToDesktop;
      this.dialog.Open( dialog.title, dialog.body, dialog.option1, dialog.option2, () =>
      {
        // In the editor the confirmation does nothing; in a build the Steam API is shut down
        // before the process is killed.
        if ( !Application.isEditor )
        {
          ForceQuitServices();
          ForceQuit();
        }
      }, () =>
      {
        /* do nothing on cancel */
      } );
    }

    private void OnApplicationQuit()
    {
      ForceQuit();
    }

    private void ForceQuit()
    {
      // Killing the process ends it at once, without the normal application shutdown.
      System.Diagnostics.Process.GetCurrentProcess().Kill();
    }

    private void ForceQuitServices()
    {
      SteamAPI.Shutdown();
    }

    public void NavigateTo( ViewId viewId )
    {
      // Avoid NPE if this scene was loaded (instead of the entire application)
      if ( !mainNavigation )
      {
        // Throwing here gives a message naming the unset inspector field instead of a null
        // reference.
        throw new InvalidOperationException( $"The property {nameof( mainNavigation )} was not set in the {name} ({GetType()} script) inspector." );
      }
      var index = ( int ) viewId;
      // Example: MOD_MANAGER is 5, so a menu with five entries (0 to 4) throws here.
      if ( ( index < 0 ) || ( index >= mainNavigation.menu.Length ) )
      {
        throw new ArgumentOutOfRangeException( nameof( viewId ) );
      }

      mainNavigation.Select( index );
    }

    private bool CanHideVersion( GameVersion version )
    {
      // True only for release types other than PUBLIC and EXPERIMENTAL.
      return ( version.releaseType != GameVersion.ReleaseType.PUBLIC ) && !( version.releaseType == GameVersion.ReleaseType.EXPERIMENTAL );
    }
  }
}
