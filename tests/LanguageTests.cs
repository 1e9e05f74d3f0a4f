using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	[Collection("Main menu")]
	public class LanguageTests
	{
		[Fact]
		public void PopupSwitchesTheLanguageAndTheLabelsChange()
		{
			Language english = I18n.instance.currentLanguage;
			Assert.Equal("Exit", MainMenuStart.Text("MainMenu/Wrapped/Exit/Label"));
			MainMenuStart.Click("Deutsch");
			MainMenuStart.Click("Confirm");

			Assert.Equal("de-DE", I18n.instance.currentLanguage.keycode);
			Assert.Null(GameObject.Find("LanguagePopup"));
			Assert.Equal("Beenden", MainMenuStart.Text("MainMenu/Wrapped/Exit/Label"));
			MainMenuStart.Click("Exit");
			Assert.Equal("Zum Desktop beenden?", MainMenuStart.Text("MainMenu/Dialog/Message"));
			MainMenuStart.Click("Option2");

			I18n.LoadLanguage(english);
			Assert.Equal("Exit", MainMenuStart.Text("MainMenu/Wrapped/Exit/Label"));
			PlayerPrefs.DeleteAll();
		}
	}
}
