using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CodeStage.AdvancedFPSCounter;
using ProjectAutomata;
using TMPro;
using UI;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The console's part of the game scene: the console with the tile-position display and the path query debugger that its
	/// `coordinates` and `pqd` turn on, the FPS counter that `fps` switches, the HUD's top notifications bar (the console's
	/// notices and the auctions won), the bill category that `smallloan` books under, and the towns' death manager that `kill` ends.
	/// </summary>
	public static class GameConsole
	{
		public static void Setup(GameObject managers, GameObject ui)
		{
			managers.GetComponentInChildren<MoneyManager>(true).cheatCategory = Data<MoneyBillCategory>("cheat");
			Settlement town = Data<Settlement>("settlement");
			// A killed town's center gives way to the abandoned one of the content.
			if (!town.GetComponent<SettlementDeathManager>()) town.gameObject.AddComponent<SettlementDeathManager>().deadTownCenterPrefab = Data<Building>("deadtowncenter");

			GameObject console = Child("Console", ui);
			PAConsole paConsole = console.AddComponent<PAConsole>();
			// The tile under the pointer, as the pointer's MousePos reads it each frame.
			GameObject tilePos = paConsole.tilePosDebugGameObject = Child("TilePosDebug", console, false);
			MousePos mouse = managers.GetComponentInChildren<MousePos>(true);
			Economy.Lines(tilePos, _ => new[] { $"Tile {mouse.debugTilePos.x} {mouse.debugTilePos.y}, index {mouse.debugTileIndex}",
				$"Biome {mouse.debugBiome}, height {mouse.debugHeight}{(mouse.debugIsWater ? ", water" : "")}",
				$"Road {mouse.debugRoadConnectivity}, rail {mouse.debugRailConnectivity}{(mouse.debugRailAt ? " " + mouse.debugRailJunctionState : "")}" });

			// The path query debugger: SelectBuilding, then L over a building, lists its path queries (a button each); a query's
			// button runs it with the pathfinder's analysis, whose frames PreviousFrame, NextFrame and Play step through.
			GameObject debugger = paConsole.pathfindingQueryDebugger = Child("PathfindingQueryDebugger", console, false);
			PathfindingDebugUI queries = debugger.AddComponent<PathfindingDebugUI>();
			UIButton("SelectBuilding", debugger, queries.StartSelecting);
			UIButton("PreviousFrame", debugger, queries.DecrementFrame);
			UIButton("NextFrame", debugger, queries.IncrementFrame);
			UIButton("Play", debugger, queries.Play);
			Child("Queries", debugger).AddComponent<QueryButtons>().debugger = queries;
			FieldInfo frame = typeof(PathfindingDebugUI).GetField("currentQueryFrame", BindingFlags.Instance | BindingFlags.NonPublic);
			Economy.Lines(debugger, _ =>
			{
				List<string> lines = new List<string> { "Selected " + queries.selectedText, queries.pathQueryStateInfo };
				if (queries.analysisData != null)
				{
					var colors = queries.analysisData[(int)frame.GetValue(queries)].colorData.Values;
					lines.Add($"{queries.analysisData.Length} frames; expanded {colors.Count(c => c == Color.red)}, open {colors.Count(c => c == Color.blue)}, path {colors.Count(c => c == Color.green)}");
				}
				return lines;
			});

			// The counter starts off; shown, it gives the frames a second.
			GameObject fps = Child("FPSCounter", ui);
			AFPSCounter counter = fps.AddComponent<AFPSCounter>();
			counter.OperationMode = OperationMode.Disabled;
			Economy.Lines(fps, _ => counter.OperationMode == OperationMode.Disabled ? new string[0] : new[] { "FPS " + Mathf.RoundToInt(1f / Time.unscaledDeltaTime) });

			// The bar at the top of the HUD: each notice's text, until its time is up.
			GameObject bar = Child("TopNotifications", ui.transform.Find("HUD").gameObject);
			TopNotificationsBar notices = bar.AddComponent<TopNotificationsBar>();
			Economy.Lines(bar, _ => notices.notifications.Select(n => n.text));
		}

		/// <summary>A button a query of the selected building, labelled with its name; a click runs it.</summary>
		class QueryButtons : MonoBehaviour
		{
			public PathfindingDebugUI debugger;
			readonly List<GameObject> buttons = new List<GameObject>();

			void LateUpdate()
			{
				PathfindingDebugUI.PathQueryUI[] queries = debugger.availableQueries ?? new PathfindingDebugUI.PathQueryUI[0];
				while (buttons.Count < queries.Length)
				{
					int i = buttons.Count;
					buttons.Add(UIButton("Query" + (i + 1), gameObject, () => debugger.SelectQuery(debugger.availableQueries[i])).gameObject);
				}
				for (int i = 0; i < buttons.Count; i++)
				{
					buttons[i].SetActive(i < queries.Length);
					if (i < queries.Length) buttons[i].GetComponentInChildren<TextMeshProUGUI>().text = queries[i].name;
				}
			}
		}
	}
}
