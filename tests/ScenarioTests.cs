/*
 * Plays the plain game and scenarios through the main menu until they end, and checks the end
 * panels, the scenario view and the scenario editor against the managers' own values. Tests that
 * change a shared scenario asset keep the old value and restore it in finally. Every test also
 * quits the game there, so the next one starts again from the menu. A scenario exported from the
 * editor is written under persistentDataPath as a mod, and its folder is deleted afterwards.
 */
using System.IO;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ScenarioTests
	{
		// The headquarters placed from the construction bar, at the first of a few tiles where it can stand.
		static void PlaceHeadquarters()
		{
			// Waits until the camera's position is a number before pointing at any tile.
			GameStart.RunUntil(() => !float.IsNaN(Camera.main.transform.position.x), 300);
			GameStart.Click("Headquarters");
			// Tries each tile in turn, waiting up to 40 for the headquarters to stand, and stops
			// at the first that takes it; the assert after the loop fails if none did.
			foreach ((int x, int y) in new[] { (64, 64), (60, 60), (56, 68), (68, 56), (60, 73), (55, 45), (42, 67), (25, 89) })
			{
				Start.Program.PointAtTile(x, y);
				EngineLoop.RunFrames(3);
				GameStart.Press(KeyCode.Mouse0);
				GameStart.RunUntil(() => Player.localPlayer.hqBuilt, 40);
				if (Player.localPlayer.hqBuilt)
					break;
			}
			Assert.True(Player.localPlayer.hqBuilt);
		}

		[Fact]
		public void BreadSoldEndsTheGameAndTheEndPanelShowsTheScore()
		{
			try
			{
				GameStart.NewGame();
				PlaceHeadquarters();
				Shop shop = Object.FindObjectsOfType<Shop>().First();
				// A delivery by the player, as a truck's unloading puts it.
				shop.storage.Put(GameData.instance.GetAsset<ProductDefinition>("bread"), 10, Player.localPlayer);
				GameStart.Click("Speed3");
				// Speed3 hurries the year in which the sales are counted.
				GameStart.RunUntil(() => EndGameManager.instance.gameEnded, 3000);
				Assert.True(EndGameManager.instance.gameEnded);
				// The panel's labels read their values at their update interval.
				GameStart.RunUntil(() => GameStart.Text("UI/End Game/description") != "" && GameStart.Text("UI/End Game/scoreString") != "", 300);
				Assert.Equal("Sell 10 Bread in a year", GameStart.Text("UI/End Game/description"));
				EndGameManager endGame = EndGameManager.instance;
				// Whole months played, by integer division of the days.
				int months = TimeManager.instance.today.CountDays() / GameDate.DAYS_IN_A_MONTH;
				// Rebuilds the panel's score as total assets times one plus the difficulty's
				// modifier, divided by one plus the months: 120000 assets, a modifier of 0.5 and
				// 11 months give 120000 * 1.5 / 12 = 15000, shown with N0 as 15,000 in an English
				// culture.
				int score = Mathf.RoundToInt(endGame.GetFinalScoreTotalAssets() * (1 + GameParametersManager.instance.difficulty.scoreModifier) / (1 + months));
				Assert.Equal(score.ToString("N0"), GameStart.Text("UI/End Game/scoreString"));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		// The content's scenario, from the main menu's scenario screen.
		internal static void PlayFirstMillion()
		{
			GameStart.Menu();
			GameStart.Click("Scenario");
			GameStart.Click("First million");
			GameStart.Click("PlayScenario");
			// World.instance is tested first, as the world object may not exist yet while the
			// scenario loads.
			GameStart.RunUntil(() => World.instance && World.instance.isWorldReady && ScenarioManager.instance.isScenarioActive, 600);
			Assert.True(ScenarioManager.instance.isScenarioActive);
			EngineLoop.RunFrames(5);
		}

		[Fact]
		public void ScenarioFromTheMenuCompletesItsObjectiveAndShowsTheScore()
		{
			try
			{
				PlayFirstMillion();
				GameStart.Click("Speed1");
				// Left to run at speed 1 until the manager reports completion, the shown score
				// must equal GetFinalScore and be at least 3000.
				GameStart.RunUntil(() => ScenarioManager.instance.hasScenarioCompleted, 1500);
				Assert.True(ScenarioManager.instance.hasScenarioCompleted);
				GameStart.RunUntil(() => GameStart.Text("UI/ScenarioEnd/score") != "" && GameStart.Text("UI/ScenarioEnd/scenarioName") != "", 300);
				Assert.Equal("First million", GameStart.Text("UI/ScenarioEnd/scenarioName"));
				Assert.Equal(ScenarioManager.instance.GetFinalScore().ToString(), GameStart.Text("UI/ScenarioEnd/score"));
				Assert.True(ScenarioManager.instance.GetFinalScore() >= 3000);
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void ScenarioWithoutStoredDataIsListedAndPlayedWithItsDefaults()
		{
			// The asset is shared by the whole run, so its data is kept here and put back in
			// finally.
			ScenarioDefinition scenario = GameData.instance.GetAssets<ScenarioDefinition>().Single(s => s.id == "firstmillion");
			ScenarioData data = scenario.scenarioData;
			try
			{
				// As a scenario's content without its objectives' data reads: its objectives take their default data.
				scenario.scenarioData = null;
				GameStart.Menu();
				GameStart.Click("Scenario");
				GameStart.Click("First million");
				// Even without stored data, the view lists the objective's category, Money.
				Assert.Equal(new[] { "Money" }, Object.FindObjectOfType<ScenarioLoadUIViewModel>().selectedObjectiveCategories.Select(c => c.name));
				GameStart.Click("PlayScenario");
				GameStart.RunUntil(() => World.instance && World.instance.isWorldReady && ScenarioManager.instance.hasScenario, 600);
				EngineLoop.RunFrames(5);
				// The objective's default data sets no amount to reach, so it is met at once.
				GameStart.Click("Speed1");
				// A limit of 300 suffices here, against 1500 elsewhere, because the objective is
				// met at once.
				GameStart.RunUntil(() => ScenarioManager.instance.hasScenarioCompleted, 300);
				Assert.True(ScenarioManager.instance.hasScenarioCompleted);
			}
			finally
			{
				scenario.scenarioData = data;
				GameStart.Quit();
			}
		}

		[Fact]
		public void ScenarioObjectiveWithoutAConstraintIsPlayedAndCompletes()
		{
			ScenarioDefinition scenario = GameData.instance.GetAssets<ScenarioDefinition>().Single(s => s.id == "firstmillion");
			// The first objective's constraint is kept and restored the same way.
			ScenarioConstraint constraint = scenario.scenarioParameters.objectives[0].constraint;
			try
			{
				// As a scenario's content whose objective names no constraint reads: the objective has no time limit.
				scenario.scenarioParameters.objectives[0].constraint = null;
				GameStart.Menu();
				GameStart.Click("Scenario");
				GameStart.Click("First million");
				// The selected scenario still lists one category holding exactly one objective.
				Assert.Single(Object.FindObjectOfType<ScenarioLoadUIViewModel>().selectedObjectiveCategories.Single().elements);
				GameStart.Click("PlayScenario");
				GameStart.RunUntil(() => World.instance && World.instance.isWorldReady && ScenarioManager.instance.isScenarioActive, 600);
				EngineLoop.RunFrames(5);
				GameStart.Click("Speed1");
				GameStart.RunUntil(() => ScenarioManager.instance.hasScenarioCompleted, 1500);
				Assert.True(ScenarioManager.instance.hasScenarioCompleted);
				GameStart.RunUntil(() => GameStart.Text("UI/ScenarioEnd/score") != "", 300);
				Assert.Equal(ScenarioManager.instance.GetFinalScore().ToString(), GameStart.Text("UI/ScenarioEnd/score"));
			}
			finally
			{
				scenario.scenarioParameters.objectives[0].constraint = constraint;
				GameStart.Quit();
			}
		}

		[Fact]
		public void EditorRefusesAnIdThatMatchesAScenariosOnceTrimmed()
		{
			try
			{
				GameStart.Menu();
				GameStart.Click("ScenarioEditor");
				GameObject.Find("NAME").GetComponent<TMP_InputField>().text = "Test valley";
				// The content's scenario has the id firstmillion; the editor stores the id trimmed.
				GameObject.Find("UNIQUEID").GetComponent<TMP_InputField>().text = "firstmillion ";
				GameStart.Click("SelectObjectives");
				GameStart.Click("Money");
				// Generate is refused, and a dialog under the main menu shows the message instead.
				GameStart.Click("Generate");
				Assert.True(GameObject.Find("MainMenu/Dialog"));
				Assert.Equal("A scenario with this id exists.", GameStart.Text("MainMenu/Dialog/Message"));
			}
			finally
			{
				GameStart.Quit();
			}
		}

		[Fact]
		public void ScenarioMadeInTheEditorIsExportedAndListedAtTheNextStart()
		{
			// The export's folder is deleted in finally, so a later run finds only one scenario
			// named Test valley for the Single below.
			string mod = System.IO.Path.Combine(Application.persistentDataPath, "mods", "ExportedScenarios");
			try
			{
				GameStart.Menu();
				GameStart.Click("ScenarioEditor");
				GameObject.Find("NAME").GetComponent<TMP_InputField>().text = "Test valley";
				// The world is generated from GameStart's seed.
				GameObject.Find("SEED").GetComponent<TMP_InputField>().text = GameStart.Seed.ToString();
				GameStart.Click("SelectObjectives");
				GameStart.Click("Money");
				// Money and Bread give one money objective and one product objective.
				GameStart.Click("Bread");
				GameStart.Click("Generate");
				// Waits for the generated world and for the ExportScenario button.
				GameStart.RunUntil(() => World.instance && World.instance.isWorldReady && GameObject.Find("ExportScenario"), 600);
				Assert.True(ScenarioManager.instance.isEditing);
				GameStart.Click("ExportScenario");
				// Option2 answers the dialog that ExportScenario opens.
				GameStart.Click("Option2");

				// The next start reads the exported scenarios' mod: the scenario view lists it, with the world it was made on.
				GameStart.Menu();
				GameStart.Click("Scenario");
				ScenarioDefinition scenario = GameData.instance.GetAssets<ScenarioDefinition>().Single(s => s.scenarioParameters.scenarioName == "Test valley");
				Assert.True(GameObject.Find("Test valley"));
				Assert.NotEmpty(scenario.worldData.height);
				// The exported money objective's target reads back as 10000000.
				Assert.Equal(10000000, scenario.scenarioData.objectivesData.OfType<ScenarioProfitObjective.Data>().Single().targetMoney);
				// Selected, the view lists its objectives; the product objective's icon, as no product has one, is its category's.
				GameStart.Click("Test valley");
				Assert.Equal(new[] { "Money", "Products" }, Object.FindObjectOfType<ScenarioLoadUIViewModel>().selectedObjectiveCategories.Select(c => c.name));
			}
			finally
			{
				GameStart.Quit();
				if (Directory.Exists(mod)) Directory.Delete(mod, true);
			}
		}
	}
}
