// Stand-in for UnityEngine.SceneManagement: scenes are named C# setups that the start registers; loading one destroys the objects not kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		readonly int h;
		internal Scene(int handle) { h = handle; }
		public int handle => h;
		public string name => SceneManager.Info(h)?.name;
		/// <summary>
		/// Returns the scene name itself, while Unity returns the scene's asset path ending in
		/// .unity.
		/// </summary>
		public string path => name;
		public int buildIndex => SceneManager.Info(h)?.index ?? -1;
		public bool isLoaded => SceneManager.Info(h)?.loaded ?? false;
		public bool IsValid() => SceneManager.Info(h) != null;
		public int rootCount => GetRootGameObjects().Length;
		public GameObject[] GetRootGameObjects()
		{
			int me = h;
			return GameObject.all.Where(g => g && !g.isAsset && g.transform.parent == null && g.sceneHandle == me).ToArray();
		}
		public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
		public static bool operator ==(Scene a, Scene b) => a.h == b.h;
		public static bool operator !=(Scene a, Scene b) => a.h != b.h;
		public override bool Equals(object o) => o is Scene s && s.h == h;
		public override int GetHashCode() => h;
	}

	public static class SceneManager
	{
		internal class Loaded { public string name; public int index; public bool loaded; }
		static readonly List<(string name, Action setup)> registered = new List<(string, Action)>();
		static readonly Dictionary<int, Loaded> loaded = new Dictionary<int, Loaded> { [1] = new Loaded { name = "", index = -1, loaded = true } };
		static readonly List<(int index, LoadSceneMode mode, AsyncOperation op)> pending = new List<(int, LoadSceneMode, AsyncOperation)>();
		static int nextHandle = 2, activeHandle = 1;
		internal static int setupHandle = 1;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		/// <summary>Registers a scene: its build index is the order of registration; setup creates its game objects.</summary>
		public static void RegisterScene(string name, Action setup) => registered.Add((name, setup));

		internal static Loaded Info(int handle) => loaded.TryGetValue(handle, out Loaded l) ? l : null;
		public static int sceneCount => loaded.Count;
		public static int sceneCountInBuildSettings => registered.Count;
		public static Scene GetActiveScene() => new Scene(activeHandle);
		public static bool SetActiveScene(Scene scene) { if (!scene.IsValid()) return false; activeHandle = setupHandle = scene.handle; return true; }
		public static Scene GetSceneAt(int index) => new Scene(loaded.Keys.ElementAt(index));
		public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(p => p.Value.name == name).Key);
		public static Scene GetSceneByBuildIndex(int index) => new Scene(loaded.FirstOrDefault(p => p.Value.index == index).Key);

		static int IndexOf(string name)
		{
			int i = registered.FindIndex(r => r.name == name || r.name.EndsWith("/" + name));
			if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			return i;
		}

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(IndexOf(sceneName), mode);
		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(sceneBuildIndex, mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(IndexOf(sceneName), mode);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(sceneBuildIndex, mode);
		/// <summary>
		/// Unloads at once within this call, even when it is the only loaded scene, whereas Unity
		/// unloads over later frames and refuses to unload the last loaded scene.
		/// </summary>
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			AsyncOperation op = new AsyncOperation();
			Unload(scene.handle);
			op.Complete();
			return op;
		}
		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

		static AsyncOperation Queue(int index, LoadSceneMode mode)
		{
			// An out-of-range build index gives null with no message, whereas Unity logs an error
			// for it.
			if (index < 0 || index >= registered.Count) return null;
			AsyncOperation op = new AsyncOperation { progress = 0.9f };
			pending.Add((index, mode, op));
			return op;
		}

		static void Unload(int handle)
		{
			if (Info(handle)?.index >= 0) EngineTrace.Write("unload scene " + Info(handle).name);
			foreach (GameObject g in new Scene(handle).GetRootGameObjects()) if (!g.dontDestroy) g.DestroyNow();
			if (loaded.Remove(handle)) sceneUnloaded?.Invoke(new Scene(handle));
		}

		// Called by EngineLoop at the start of a frame: loads the scenes asked for since the last frame.
		internal static void RunPending()
		{
			while (pending.Count > 0)
			{
				var p = pending[0];
				if (!p.op.allowSceneActivation) return;
				pending.RemoveAt(0);
				Scene old = GetActiveScene();
				if (p.mode == LoadSceneMode.Single)
				{
					EngineLoop.FlushDestroyed();
					foreach (int h in loaded.Keys.ToArray()) Unload(h);
					foreach (GameObject g in GameObject.all.Where(g => g.dontDestroy && !g.isAsset)) g.sceneHandle = 0;
				}
				int handle = nextHandle++;
				loaded[handle] = new Loaded { name = registered[p.index].name, index = p.index };
				if (p.mode == LoadSceneMode.Single) activeHandle = handle;
				int before = setupHandle;
				setupHandle = handle;
				registered[p.index].setup();
				setupHandle = p.mode == LoadSceneMode.Single ? handle : before;
				loaded[handle].loaded = true;
				EngineTrace.Write("scene loaded " + registered[p.index].name + " (build index " + p.index + ")");
				Time.levelLoadTime = Time.time;
				if (p.mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, GetActiveScene());
				sceneLoaded?.Invoke(new Scene(handle), p.mode);
				p.op.Complete();
			}
		}
	}
}
