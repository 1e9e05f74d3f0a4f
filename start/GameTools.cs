using ProjectAutomata;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The tools around the game: the pause menu's way back to the main menu (the main menu that Escape opens in the game).
	/// </summary>
	public static class GameTools
	{
		/// <summary>
		/// The menu's Main menu button, which leaves the game for the reloaded main menu once its dialog is confirmed. A menu reloaded
		/// from the game finds the mods loaded already (the first mod loader stays), so it takes the world composition at once.
		/// </summary>
		public static void MainMenuSetup(MainMenu menu)
		{
			menu.dialogs.exitToMainMenu = new MainMenuDialogConfig.DialogConfig { title = "Main menu", body = "Leave the game for the main menu?", option1 = "Yes", option2 = "No" };
			UIButton("ExitToMainMenu", menu.mainMenuWrappedObject, menu.ReturnToMainMenu);
			if (ModLoader.instance == null) return;
			menu.standardComposition = Composition.Standard();
			foreach (DifficultyScreenViewModel screen in menu.GetComponentsInChildren<DifficultyScreenViewModel>(true))
				screen.standardComposition = menu.standardComposition;
		}
	}
}
