using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
	/// <summary>
	/// Plays the engine's part: registers the scenes, loads the first one and runs frames,
	/// feeding the input script's events in between.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string script = null;
			int frames = 600;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--trace") EngineTrace.on = true;
				else if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];
				else if (args[i] == "--frames" && i + 1 < args.Length) frames = int.Parse(args[++i]);
			}
			Scenes.Register();
			UnityEngine.SceneManagement.SceneManager.LoadScene(0);
			int run = 0;
			foreach (string raw in script != null ? File.ReadAllLines(script) : new string[0])
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				int space = line.IndexOf(' ');
				string verb = space < 0 ? line : line.Substring(0, space);
				string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
				switch (verb)
				{
					case "frames":
						run = Run(run, Math.Min(int.Parse(arg), frames - run));
						break;
					case "key":
						Input.PressKey(arg);
						break;
					case "hold":
					case "release":
						Input.SetKey(Input.ParseKey(arg), verb == "hold");
						break;
					case "mouse":
						float[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray();
						Input.SetMousePosition(new Vector3(xy[0], xy[1], 0f));
						break;
					case "wheel":
						Input.Scroll(new Vector2(0f, float.Parse(arg, CultureInfo.InvariantCulture)));
						break;
					case "tile":
						int[] tile = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
						PointAtTile(tile[0], tile[1]);
						break;
					case "coast":
						int[] coast = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
						if (Transport.Coast(coast[0], coast[1], coast[2]) is (int cx, int cy))
							PointAtTile(cx, cy);
						break;
					case "spot":
						BarCommands.Spot(arg);
						break;
					case "show":
						Debug.Log(Show(arg));
						break;
					case "click":
						GameObject[] before = Shown();
						if (!EventSystem.SimulateClick(arg)) Debug.LogWarning("click: no active object named " + arg);
						else Debug.Log("click " + arg + ": shown " + Names(Shown().Except(before)) + ", hidden " + Names(before.Except(Shown())));
						break;
					case "console":
						// {NAME} stands for the first text shown under the object NAME, as a user reads it off the screen and types it.
						Scenes.Console(System.Text.RegularExpressions.Regex.Replace(arg, @"\{(.+?)\}", m => Texts(m.Groups[1].Value).FirstOrDefault() ?? ""));
						break;
					case "type":
						Tools.Type(arg);
						break;
					case "restart":
						ScenarioEditor.Restart();
						break;
					case "quit":
						Debug.Log("quit");
						return 0;
					default:
						Debug.LogError("unknown script line: " + line);
						return 2;
				}
				if (run >= frames || EngineLoop.QuitRequested) return 0;
			}
			Run(run, frames - run);
			return 0;
		}

		// The scene objects that are active, to show what a click's handler changed.
		static GameObject[] Shown() => Resources.FindObjectsOfTypeAll<GameObject>().Where(g => g.activeInHierarchy).ToArray();
		static string Names(IEnumerable<GameObject> objects) => "[" + string.Join(", ", objects.Select(g => g.name)) + "]";

		// Moves the pointer onto a tile's centre on the ground (its corners' mean height, or the water
		// surface) as the main camera sees it, where the game's MousePos finds the tile back.
		public static void PointAtTile(int x, int y)
		{
			Camera camera = Camera.main;
			if (camera == null || World.instance == null || !Tile.IsValid(x, y))
			{
				Debug.LogWarning("tile: no main camera, world or tile " + x + " " + y);
				return;
			}
			int index = Tile.GetIndex(x, y);
			Vector3 screen = camera.WorldToScreenPoint(Tile.GetPositionTileCenter(index) + Vector3.up * World.Height.GetTileHeightFloat(index, 0f, false));
			Input.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
			bool seen = screen.z > 0f && screen.x >= 0f && screen.y >= 0f && screen.x <= Screen.width && screen.y <= Screen.height;
			Debug.Log("tile " + x + " " + y + ": pointer at " + Mathf.RoundToInt(screen.x) + " " + Mathf.RoundToInt(screen.y) + (seen ? "" : " (off screen)"));
		}

		// The texts of the active labels under the active object of that name, in hierarchy order: how a run reads the screen.
		static string Show(string name)
		{
			if (GameObject.Find(name) == null) return "show: no active object named " + name;
			return "show " + name + ": [" + string.Join(" | ", Texts(name)) + "]";
		}

		static IEnumerable<string> Texts(string name)
		{
			GameObject target = GameObject.Find(name);
			if (target == null) return new string[0];
			return target.GetComponentsInChildren<Graphic>().Where(g => g.isActiveAndEnabled)
				.Select(g => g is TMP_Text tmp ? tmp.text : g is Text text ? text.text : null)
				.Where(t => !string.IsNullOrEmpty(t)).Select(t => t.Replace("\n", " "));
		}

		static int Run(int run, int count)
		{
			for (int i = 0; i < count && !EngineLoop.QuitRequested; i++, run++) EngineLoop.RunFrame();
			return run;
		}
	}
}
