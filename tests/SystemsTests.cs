/*
 * Runs whole-game flows in a live session: the speed controls and the calendar, research order and
 * unlocks, saving and loading through the menu, updating an older save, saves holding events, and
 * refusing a damaged file. The helpers open the pause menu with Escape and list saves once the
 * load view's task has finished. SaveAndLoadFromTheMenu joins them into one save-and-reload step.
 * Tests that watch the log subscribe a recorder first and remove it in finally before the game
 * quits.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class SystemsTests
	{
		[Fact]
		public void SpeedButtonsAndKeysChangeTheSpeedAndMonthsPass()
		{
			try
			{
				GameStart.NewGame();
				GameStart.Click("Pause");
				Assert.True(SpeedControls.instance.isPaused);
				Assert.Equal(0f, Time.timeScale);
				GameStart.Click("Speed3");
				// Speed3 sets a time scale of 4, not 3.
				Assert.Equal(4f, Time.timeScale);

				// The speed keys work once the headquarters stand (as the construction bar sets them).
				Player.localPlayer.hq = Building.Create(GameData.instance.GetAsset<Building>("headquarters"), 60, 60, Direction.North, Player.localPlayer);
				GameStart.Press(KeyCode.Space);
				Assert.True(SpeedControls.instance.isPaused);
				GameStart.Press(KeyCode.Alpha3);
				// Pressing 3 gives level 2, so the level here is one below the key's digit.
				Assert.Equal(2, SpeedControls.instance.level);

				var months = new List<GameDate>();
				// The handler collects each month start, and the first one caught must equal
				// GameDate(1, 2, 1), shown as Feb 01.
				TimeManager.instance.onMonthStart += months.Add;
				GameStart.RunUntil(() => months.Count > 0, 600);
				Assert.Equal(new GameDate(1, 2, 1), months.Single());
				Assert.StartsWith("Feb 01", TimeManager.instance.dateVisual);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void ResearchProgressesAndUnlocksAndRequirementsComeFirst()
		{
			try
			{
				GameStart.NewGame();
				GameStart.Click("Speed3");
				GameStart.Click("TechTree");
				GameStart.Click("cheapmines");
				GameStart.Click("Research");
				TechTreeAgent agent = Player.localPlayer.GetComponent<TechTreeAgent>();
				TechTreeUnlock pumps = GameData.instance.GetAsset<TechTreeUnlock>("pumps"), mines = GameData.instance.GetAsset<TechTreeUnlock>("cheapmines");
				// Cheaper mines requires the pumps: they are researched first, and it cannot be moved in front of them.
				Assert.Equal(pumps, agent.research.activeUnlock);
				// The move is refused, and the queue keeps the pumps first.
				agent.research.MoveInFrontOf(mines, pumps);
				Assert.Equal(new[] { pumps, mines }, agent.research.queue);

				// Research runs from day to day once the headquarters stand (as the construction bar sets them).
				Player.localPlayer.hq = Building.Create(GameData.instance.GetAsset<Building>("headquarters"), 60, 60, Direction.North, Player.localPlayer);
				// Unlocking the pumps makes the water pump buildable, and the queue moves on to
				// the mines.
				GameStart.RunUntil(() => agent.IsUnlocked(pumps), 300);
				Assert.True(agent.IsBuildingUnlocked(GameData.instance.GetAsset<Building>("waterpump")));
				Assert.False(agent.IsUnlocked(mines));
				Assert.Equal(mines, agent.research.activeUnlock);
				GameStart.RunUntil(() => agent.IsUnlocked(mines), 300);
				Building mine = GameData.instance.GetAsset<Building>("mine");
				// Cheaper mines bring a mine to 0.8 of its base cost, so a base of 1000 would cost
				// 800.
				Assert.Equal(mine.baseCost * 0.8, agent.GetBuildingCost(mine), 3);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		// Escape until the menu shows: a new world opens in the construction bar's headquarters mode, which the first Escape leaves.
		static void PauseMenu()
		{
			// At most three presses, stopping as soon as the menu shows.
			for (int i = 0; i < 3 && !MainMenu.IsShown; i++) GameStart.Press(KeyCode.Escape);
			Assert.True(MainMenu.IsShown);
		}

		static SavegameUI.SavegameUIEntry[] ListedSaves()
		{
			GameStart.Click("Load");
			SavegameUI load = MainMenu.instance.savegameUi;
			// The load view reads the save headers in a task, so its list is read only once
			// loadingTask is null.
			GameStart.RunUntil(() => load.loadingTask == null, 300);
			return load.savegames;
		}

		[Fact]
		public void SaveThenLoadGivesTheSameWorld()
		{
			try
			{
				// An older file of this name is removed first, so the listed entry is the one
				// written now.
				File.Delete(SavegameStorage.GetSavegamePath("SystemsTest"));
				GameStart.NewGame();
				EngineLoop.RunFrames(100);
				PauseMenu();
				GameStart.Click("Save");
				GameObject.Find("SaveName").GetComponent<TMP_InputField>().text = "SystemsTest";
				GameStart.Click("SaveButton");
				string date = TimeManager.instance.dateVisual;
				// Names with tiles, sorted, compare the buildings regardless of the order
				// FindObjectsOfType returns them in.
				string[] buildings = Object.FindObjectsOfType<Building>().Select(b => b.name + b.tile).OrderBy(n => n).ToArray();
				int[] random = SavegameManager.GetRandomState(World.instance.deterministicRandom);
				// Escape resumes the game, and after 100 frames the date must have moved on, so a
				// match after loading shows the load restored it.
				GameStart.Press(KeyCode.Escape);
				EngineLoop.RunFrames(100);
				Assert.NotEqual(date, TimeManager.instance.dateVisual);

				PauseMenu();
				Assert.Contains(ListedSaves(), s => s.header.name == "SystemsTest");
				GameStart.RunUntil(() => GameObject.Find("SystemsTest"), 60);
				// Two clicks on the entry load it.
				GameStart.Click("SystemsTest");
				GameStart.Click("SystemsTest");
				GameStart.RunUntil(() => World.instance && World.instance.isWorldReady && World.instance.isLoadedFromSavegame, 600);

				Assert.Equal(date, TimeManager.instance.dateVisual);
				Assert.Equal(buildings, Object.FindObjectsOfType<Building>().Select(b => b.name + b.tile).OrderBy(n => n).ToArray());
				// The random state was saved as it stood (the loaded world has drawn from it since).
				Assert.Equal(random, SavegameStorage.LoadSavegame("SystemsTest").worldData.randomState);

				// Autosave writes its first slot once its interval (an option, kept in the player prefs) has passed.
				File.Delete(SavegameStorage.GetSavegamePath("Autosave 1"));
				// An interval of one makes the autosave come due soon after.
				GameOptions.autosaveInterval = 1f;
				GameStart.RunUntil(() => SavegameStorage.SavegameExists("Autosave 1"), 300);
				Assert.True(SavegameStorage.SavegameExists("Autosave 1"));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void OlderSaveIsUpdatedWhenLoaded()
		{
			var log = new List<string>();
			Application.LogCallback record = (text, stack, type) => log.Add(text);
			Application.logMessageReceived += record;
			try
			{
				File.Delete(SavegameStorage.GetSavegamePath("Older"));
				GameStart.NewGame();
				Savegame older = SavegameManager.instance.CreateSavegame();
				// The savegame and its header are both marked version 125, so the load has to
				// update it.
				older.savegameVersion = 125;
				SavegameHeader header = SavegameHeader.Create("Older");
				header.saveFormatVersion = 125;
				SavegameStorage.SaveSavegame("Older", older, header);
				// Waits for the file to be written before the load view lists it.
				SavegameStorage.WaitSavingCompleted();

				PauseMenu();
				ListedSaves();
				GameStart.RunUntil(() => GameObject.Find("Older"), 60);
				GameStart.Click("Older");
				GameStart.Click("Older");
				GameStart.RunUntil(() => World.instance && World.instance.isWorldReady && World.instance.isLoadedFromSavegame, 600);
				Assert.True(World.instance.isLoadedFromSavegame);
				// The log shows the step from 125 to 126 and the updater invoked for it.
				Assert.Contains("Updating savegame from version 125. Target version 126.", log);
				Assert.Contains("Invoking ProjectAutomata.SavegameUpdater125.", log);
			}
			finally
			{
				Application.logMessageReceived -= record;
				GameStart.Quit();
			}
		}

		/// <summary>Saves the game under the name, then loads it back from the main menu's load view, as the player does.</summary>
		internal static void SaveAndLoadFromTheMenu(string name)
		{
			SavegameStorage.SaveSavegame(name, SavegameManager.instance.CreateSavegame(), SavegameHeader.Create(name));
			SavegameStorage.WaitSavingCompleted();
			PauseMenu();
			ListedSaves();
			GameStart.RunUntil(() => GameObject.Find(name), 60);
			GameStart.Click(name);
			GameStart.Click(name);
			GameStart.RunUntil(() => World.instance && World.instance.isWorldReady && World.instance.isLoadedFromSavegame, 600);
		}

		[Fact]
		public void SaveWithAGlobalEventActiveLoadsItBack()
		{
			var log = new List<string>();
			// Only errors are kept, as the test checks that no error about saving was logged.
			Application.LogCallback record = (text, stack, type) => { if (type == LogType.Error) log.Add(text); };
			Application.logMessageReceived += record;
			try
			{
				File.Delete(SavegameStorage.GetSavegamePath("GlobalEvent"));
				GameStart.NewGame();
				// With no buildings of the player the event lands in no region: its effect is global.
				Start.Scenes.Console("trigger_static_event Export boom");
				Assert.Null(Player.localPlayer.worldEvents.GetActiveStaticEvents().Single().region);
				SaveAndLoadFromTheMenu("GlobalEvent");
				Assert.True(World.instance.isLoadedFromSavegame);
				// The loaded event is matched by its data's name, exportBoom.
				Assert.Equal("exportBoom", Player.localPlayer.worldEvents.GetActiveStaticEvents().Single().data.name);
				Assert.DoesNotContain(log, l => l.StartsWith("Exception catched while saving"));
			}
			finally
			{
				Application.logMessageReceived -= record;
				GameStart.Quit();
			}
		}

		[Fact]
		public void SaveWithADynamicEventActiveChecksItsObjectiveAfterLoad()
		{
			var log = new List<string>();
			Application.LogCallback record = (text, stack, type) => { if (type == LogType.Error) log.Add(text); };
			Application.logMessageReceived += record;
			try
			{
				File.Delete(SavegameStorage.GetSavegamePath("OreDrive"));
				GameStart.NewGame();
				DevConsole.Console.ExecuteCommand("trigger_dynamic_event Ore drive");
				SaveAndLoadFromTheMenu("OreDrive");
				// A condition that never holds runs the game for the full limit of 5, giving the
				// loaded event time to set its checker.
				GameStart.RunUntil(() => false, 5);
				Assert.NotNull(Player.localPlayer.worldEvents.GetActiveDynamicEvents().Single().objectiveChecker);
				Assert.DoesNotContain(log, l => l.StartsWith("Could not find event checker"));
			}
			finally
			{
				Application.logMessageReceived -= record;
				GameStart.Quit();
			}
		}

		[Fact]
		public void DynamicEventNeedsOnlyTheProductsOfItsTargets()
		{
			try
			{
				GameStart.NewGame();
				DevConsole.Console.ExecuteCommand("trigger_dynamic_event Ore drive");
				DynamicWorldEvent drive = Player.localPlayer.worldEvents.GetActiveDynamicEvents().Single();
				// The ore drive asks for 50 ore and for no other product.
				Assert.Equal(50, drive.NeededProductAmount(GameData.instance.GetAsset<ProductDefinition>("ore")));
				Assert.Equal(0, drive.NeededProductAmount(GameData.instance.GetAsset<ProductDefinition>("grain")));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void DamagedSaveIsRefusedWithTheGamesMessage()
		{
			var log = new List<string>();
			Application.LogCallback record = (text, stack, type) => { if (type == LogType.Error) log.Add(text); };
			// The threaded event also receives messages logged off the main thread, as the header
			// loading in a task may log them.
			Application.logMessageReceivedThreaded += record;
			try
			{
				GameStart.Menu();
				string path = SavegameStorage.GetSavegamePath("Damaged");
				// Five bytes that form no savegame.
				File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5 });
				Assert.DoesNotContain(ListedSaves(), s => s.path == path);
				Assert.Contains("Error while loading savegame headers on file " + path + " !", log);
				// The damaged file is left out of the list, logged as an error, and no world is
				// loaded.
				Assert.False(World.instance);
			}
			finally
			{
				Application.logMessageReceivedThreaded -= record;
				File.Delete(SavegameStorage.GetSavegamePath("Damaged"));
				GameStart.Quit();
			}
		}
	}
}
