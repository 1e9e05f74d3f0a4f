using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
  /// <summary>
  /// Simple navigation bar with selectable items
  /// </summary>
  public class NavigationMenuUI : MonoBehaviour
  {
    [Serializable]
    public class MenuEntry
    {
      // Object containing the inactive GUI
      public GameObject inactive;

      // Object containing the GUI for when this menu is selected
      public GameObject active;

      /// <summary>
      ///   All UI elements that are managed by this menu.
      ///   This is the list of UI elements that should be activated/deactivated when selecting a tab.
      ///   Make sure you add ALL objects which might be displayed when this tab is selected.
      /// </summary>
      public GameObject[] content;

      /// <summary>
      ///   If set, this tab is only selectable from the main menu.
      /// </summary>
      public bool onlyInMainMenu;

      /// <summary>
      ///   If set, this tab is only selectable from within a savegame.
      /// </summary>
      public bool onlyInGame;

      /// <summary>
      ///   If set, this tab is disabled when the tutorial is running.
      /// </summary>
      public bool disableInTutorial;

      /// <summary>
      ///   If set, this tab is disabled when the scenario editor is running.
      /// </summary>
      public bool disableInScenarioEditor;

      /// <summary>
      ///  If set, this tab is disabled when the game is a demo.
      /// </summary>
      public bool disableInDemo;

      private bool _isActive;

      public bool isActive
      {
        get { return _isActive; }
        set
        {
          foreach ( var item in content )
          {
            // Content with an IDisableController is toggled through it instead of having its
            // GameObject disabled.
            var disableController = item.GetComponent<IDisableController>();
            if ( disableController != null )
            {
              disableController.SetEnabled( value );
            }
            else
            {
              item.SetActive( value );
            }
          }

          if ( active != null )
          {
            active.SetActive( value );
          }

          if ( inactive != null )
          {
            inactive.SetActive( !value );
          }

          _isActive = value;
        }
      }
    }

    public MenuEntry[] menu;

    public int selectedOnEnable = -1;

    private int _currentlySelected = -1;
    public int currentlySelected
    {
      get { return _currentlySelected; }
    }

    private bool IsIngame()
    {
      // With no MainMenu present, the game state is assumed to be in game.
      return MainMenu.instance == null || MainMenu.instance.isIngame;
    }

    private bool IsInTutorial()
    {
      return TutorialManager.instance && TutorialManager.instance.isTutorialActive;
    }

    private bool IsInScenarioEditor()
    {
      return ScenarioManager.instance && ScenarioManager.instance.isEditing;
    }

    private bool IsInDemo()
    {
      return GameVersion.Get().demo;
    }

    public void Update()
    {
      // Make sure entries are visually disabled if tab isn't enabled
      for ( var i = 0; i < menu.Length; i++ )
      {
        var item = menu[ i ];

        if ( !CheckDisabled( i ) )
        {
          continue;
        }

        if ( item.inactive )
        {
          item.inactive.SetActive( false );
        }

        if ( item.active )
        {
          item.active.SetActive( false );
        }

        foreach ( var child in item.content )
        {
          child.SetActive( false );
        }
      }
    }

    private bool CheckDisabled( int i )
    {
      var menuEntry = menu[ i ];
      return ( menuEntry.onlyInGame && !IsIngame() ) ||
             ( menuEntry.onlyInMainMenu && IsIngame() ) ||
             ( menuEntry.disableInTutorial && IsInTutorial() ) ||
             ( menuEntry.disableInScenarioEditor && IsInScenarioEditor() ) ||
             ( menuEntry.disableInDemo && IsInDemo());
    }

    public void OnEnable()
    {
      DeselectAll();
      // -1 means no tab is selected on enable; a disabled default is also skipped.
      if ( ( selectedOnEnable != -1 ) && !CheckDisabled( selectedOnEnable ) )
      {
        Select( selectedOnEnable );
      }
    }



    public void DeselectAll()
    {
      for ( var i = 0; i < menu.Length; i++ )
      {
        menu[ i ].isActive = false;
      }
      Update();
    }

    public void Select( int index )
    {
      // Select does not check CheckDisabled, but Update will hide a disabled tab on the next
      // frame.
      if ( _currentlySelected != -1 )
      {
        menu[ _currentlySelected ].isActive = false;
      }

      menu[ index ].isActive = true;
      _currentlySelected = index;
    }
  }
}
