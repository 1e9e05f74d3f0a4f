/*
 * Generates worlds along the menu's paths and checks the outcome: the difficulty presets in the
 * New Game tab, a generated world that runs without logging errors, and a heightmap that is turned
 * down with a dialog. Each test ends in a finally block that quits the game, and removes any log
 * listener and copied file, so a failed assertion leaves none of them behind for later tests.
 */
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class WorldGenerationTests
	{
		[Fact]
		public void TheNewGameTabListsTheDifficultyPresets()
		{
			try
			{
				GameStart.Menu();
				// A composition named Standard is registered before the options panel is built
				// from the menu.
				GameData.instance.RegisterObject(EngineLoop.NewPrefab("Standard").AddComponent<WGComposition>());
				GameObject tab = new GameObject("NewGameTab");
				// The tab is kept inactive until the prefab list also holds the String and Int
				// option prefabs, and is then activated.
				tab.SetActive(false);
				MainMenuWorldGeneratorOptions ui = Start.Scenes.OptionsPanel<MainMenuWorldGeneratorOptions, WorldOptionDescription, EnumOptionUI>("Options", tab);
				ui.prefabs = ui.prefabs.Concat(new[] { Start.ScenarioEditor.Prefab<StringOptionUI>(OptionsUI.OptionType.String), Start.ScenarioEditor.Prefab<IntOptionUI>(OptionsUI.OptionType.Int) }).ToArray();
				tab.SetActive(true);

				// The values must come in this order, with Easy as the current label.
				Assert.Contains(tab.GetComponentsInChildren<EnumSelectionControl>(), c => c.label.text == "Easy" && c.enumValues.SequenceEqual(new[] { "Easy", "Normal", "Hard", "Custom" }));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void NewGameFromTheMenuGeneratesAWorldThatRuns()
		{
			var log = new List<string>();
			// Only errors and exceptions are recorded, so warnings don't fail the test.
			Application.LogCallback record = (text, stack, type) => { if (type == LogType.Exception || type == LogType.Error) log.Add(text); };
			Application.logMessageReceived += record;
			try
			{
				GameStart.NewGame();
				var start = TimeManager.instance.today;
				EngineLoop.RunFrames(300);

				Assert.NotEmpty(RegionManager.instance.regions);
				Assert.All(RegionManager.instance.regions, r => Assert.NotEmpty(r.tiles));
				Assert.NotEmpty(SettlementManager.instance.settlements);
				Assert.Contains(World.ResourceNodes.resourceNodes, n => n && !World.Water.IsWater(Tile.GetIndex(n.transform.position)));
				Assert.Contains(World.Block.blocked, b => (b & BlockReason.Water) != 0);
				// WGWorldFinish leaves no step of more than one level between neighbouring corners inside the map.
				var h = World.Height.GetHeightData();
				int w = World.Size + 1;
				// The grid has Size + 1 corners a side; for Size 128, w is 129, and rows and
				// columns 2 to 125 are checked, so i + 1 and i + w stay inside.
				Assert.DoesNotContain(Enumerable.Range(2 * w, (w - 5) * w).Where(i => i % w >= 2 && i % w < w - 3), i => System.Math.Abs(h[i] - h[i + 1]) > 1 || System.Math.Abs(h[i] - h[i + w]) > 1);
				Assert.True(TimeManager.instance.today > start);
				Assert.True(MoneyManager.instance.GetBalance(Player.localPlayer.money) > 0);
				Assert.NotEqual(start.ToUiString(), GameStart.Text("DateLabel"));
				Assert.Empty(log);
			}
			finally
			{
				Application.logMessageReceived -= record;
				GameStart.Quit();
			}
		}

		[Fact]
		public void AHeightmapWhereNoLandGetsARegionIsRefused()
		{
			// tests/islands.png, a heightmap of the player's (128 greys a side, as the smallest map's tiles): sea (black) with two
			// islands of flat land (grey 96), one flat but too small for a region (tiles 20..59), one too small to have a flat spot
			// (tiles 92..99), so the two fail for different reasons.
			string file = System.IO.Path.Combine(Application.streamingAssetsPath, "Heightmaps", "islands.png");
			// The image is copied from the test's output folder into the game's Heightmaps folder,
			// overwriting any copy already there, and is deleted in the finally block.
			System.IO.File.Copy(System.IO.Path.Combine(System.AppContext.BaseDirectory, "islands.png"), file, true);
			try
			{
				GameStart.Menu();
				GameStart.Click("Career");
				GameStart.Click("Heightmaps");
				HeightmapSelectionViewModel heightmaps = Object.FindObjectOfType<HeightmapSelectionViewModel>();
				while (heightmaps.selectedHeightmapName != "islands") GameStart.Click("NextHeightmap");
				GameStart.Click("Play");
				// Waits up to 600 frames for the menu's dialog to appear.
				GameStart.RunUntil(() => GameObject.Find("MainMenu/Dialog"), 600);
				Assert.True(GameObject.Find("MainMenu/Dialog"));
				Assert.Equal("No regions were found", GameStart.Text("MainMenu/Dialog/Message"));
			}
			finally
			{
				GameStart.Quit();
				System.IO.File.Delete(file);
			}
		}
	}
}
