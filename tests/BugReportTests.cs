using System.IO;
using System.Linq;
using Path = System.IO.Path;
using System.Threading;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The bug reporter of the main menu's report form against the receiver that the start runs, and the version check. The form's
	/// own Send needs the game's savegame, so it is sent from a running game; the others send the report that the reporter builds
	/// from the form, a save and a screenshot.
	/// </summary>
	public class BugReportTests : System.IDisposable
	{
		public void Dispose() => GameStart.Quit();

		static UnityWebRequest Report(MainMenu menu)
		{
			Debug.Log("A line of the player log");
			UnityWebRequest request = menu.GetComponent<BugReporter>().ReportBug("Trucks stop at the warehouse", "The trucks wait and never unload.",
				"A new player", "player@example.com", new byte[] { 1, 2, 3 }, new Texture2D(4, 4));
			request.SendWebRequest();
			for (int i = 0; i < 500 && !request.isDone; i++)
			{
				Thread.Sleep(10);
				EngineLoop.RunFrame();
			}
			Assert.True(request.isDone);
			return request;
		}

		[Fact]
		public void ReportWithSaveAndScreenshotIsStoredByTheReceiver()
		{
			UnityWebRequest request = Report(GameStart.Menu());
			Assert.Equal(200, request.responseCode);
			string stored = Path.Combine(Application.rootPath, "crash-receiver", request.downloadHandler.text.Replace("stored ", ""));
			Assert.Contains("Error: Trucks stop at the warehouse", File.ReadAllText(Path.Combine(stored, "log.txt")));
			Assert.Equal("The trucks wait and never unload.", File.ReadAllText(Path.Combine(stored, "description.txt")));
			Assert.Equal("player@example.com", File.ReadAllText(Path.Combine(stored, "contact")));
			Assert.Contains("A line of the player log", File.ReadAllText(Path.Combine(stored, "player-log.txt")));
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(stored, "savegame.sav")));
			Assert.True(File.Exists(Path.Combine(stored, "screenshot.jpg")));
		}

		/// <summary>A new game's main menu (the second Escape; the first closes the bar's menu) opens the form, filled in.</summary>
		static BugReporterUI FormFilledInAGame()
		{
			GameStart.NewGame();
			GameStart.Press(KeyCode.Escape);
			GameStart.Press(KeyCode.Escape);
			GameStart.Click("ReportBug");
			BugReporterUI form = Object.FindObjectOfType<BugReporterUI>();
			form.titleField.text = "Trucks stop at the warehouse";
			form.nameField.text = "A new player";
			form.descriptionField.text = "The trucks wait at the warehouse and never unload.";
			return form;
		}

		/// <summary>Runs frames 10 ms apart, while the upload is on its way to the receiver, at most the given count.</summary>
		static void RunFramesWhile(System.Func<bool> waiting, int frames)
		{
			for (int i = 0; i < frames && waiting(); i++)
			{
				Thread.Sleep(10);
				EngineLoop.RunFrame();
			}
		}

		[Fact]
		public void FormSentInAGameUploadsTheGamesSavegame()
		{
			BugReporterUI form = FormFilledInAGame();
			GameStart.Click("Send");
			RunFramesWhile(() => !form.responseOkRect.gameObject.activeSelf, 500);
			Assert.True(form.responseOkRect.gameObject.activeSelf);
			string stored = new DirectoryInfo(Path.Combine(Application.rootPath, "crash-receiver")).GetDirectories().OrderBy(d => d.CreationTimeUtc).Last().FullName;
			Assert.Equal("The trucks wait at the warehouse and never unload.", File.ReadAllText(Path.Combine(stored, "description.txt")));
			Assert.True(new FileInfo(Path.Combine(stored, "savegame.sav")).Length > 0);
		}

		[Fact]
		public void FormSentTwiceUploadsOneReport()
		{
			BugReporterUI form = FormFilledInAGame();
			DirectoryInfo receiver = new DirectoryInfo(Path.Combine(Application.rootPath, "crash-receiver"));
			int before = receiver.Exists ? receiver.GetDirectories().Length : 0;
			// A second click while the first report is on its way sends nothing more.
			GameStart.Click("Send");
			GameStart.Click("Send");
			RunFramesWhile(() => !form.responseOkRect.gameObject.activeSelf, 500);
			Assert.True(form.responseOkRect.gameObject.activeSelf);
			RunFramesWhile(() => true, 50);
			Assert.Equal(before + 1, receiver.GetDirectories().Length);
		}

		[Fact]
		public void VersionCheckShowsThatANewerVersionIsOut()
		{
			VersionRetriever.gameIsUpToDate = true;
			MainMenu menu = GameStart.Menu();
			Assert.Equal("0001", menu.GetComponentInChildren<VersionRetriever>().devboxVersionStable);
			Assert.False(VersionRetriever.gameIsUpToDate);
			Assert.NotNull(GameObject.Find("NotUpToDate"));
		}
	}
}
