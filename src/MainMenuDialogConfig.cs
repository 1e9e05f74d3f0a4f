/*
 * Holds inspector-edited texts for the confirmation dialogs; MainMenu reads a DialogConfig's
 * title, body and two option labels to open its EasyDialog.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
  public class MainMenuDialogConfig : MonoBehaviour
  {
    [Serializable]
    public class DialogConfig
    {
      public string title;

      [TextArea]
      public string body;

      /// <summary>
      /// Default button labels, kept unless changed in the inspector.
      /// </summary>
      public string option1 = "Yes";
      public string option2 = "No";
    }

    public DialogConfig exitToMainMenu;
    public DialogConfig exitToDesktop;
    public DialogConfig exitToDesktopInGame;
    public DialogConfig loadSavegameInGame;
    public DialogConfig loadOutdatedSavegame;
    public DialogConfig overwriteSavegame;
    public DialogConfig deleteAllSavegames;
    public DialogConfig resolutionFixer;
    public DialogConfig modsChanged;
    public DialogConfig loadedSavegameMissingMods;
    public DialogConfig loadedSavegameOutdatedMods;
  }
}
