using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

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
					case "click":
						GameObject[] before = Shown();
						if (!EventSystem.SimulateClick(arg)) Debug.LogWarning("click: no active object named " + arg);
						else Debug.Log("click " + arg + ": shown " + Names(Shown().Except(before)) + ", hidden " + Names(before.Except(Shown())));
						break;
					case "console":
						Scenes.Console(arg);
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

		static int Run(int run, int count)
		{
			for (int i = 0; i < count && !EngineLoop.QuitRequested; i++, run++) EngineLoop.RunFrame();
			return run;
		}
	}
}
