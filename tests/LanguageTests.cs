/*
 * A menu test that picks German in the language popup and confirms it. It checks that the popup
 * closes and that the exit label and exit dialog turn German, then restores English.
 */
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class LanguageTests
	{
		[Fact]
		public void PopupSwitchesTheLanguageAndTheLabelsChange()
		{
			GameStart.Menu();
			Language english = I18n.instance.currentLanguage;
			Assert.Equal("Exit", GameStart.Text("MainMenu/Wrapped/Exit/Label"));
			GameStart.Click("Deutsch");
			GameStart.Click("Confirm");

			Assert.Equal("de-DE", I18n.instance.currentLanguage.keycode);
			Assert.Null(GameObject.Find("LanguagePopup"));
			Assert.Equal("Beenden", GameStart.Text("MainMenu/Wrapped/Exit/Label"));
			GameStart.Click("Exit");
			Assert.Equal("Zum Desktop beenden?", GameStart.Text("MainMenu/Dialog/Message"));
			GameStart.Click("Option2");

			// Restored straight through I18n, then the stored preferences are cleared.
			I18n.LoadLanguage(english);
			Assert.Equal("Exit", GameStart.Text("MainMenu/Wrapped/Exit/Label"));
			PlayerPrefs.DeleteAll();
		}
	}
}
