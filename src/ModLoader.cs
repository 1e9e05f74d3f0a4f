/*
 * Runs the startup loading sequence as one coroutine: singleton setup, Harmony creation, asset
 * preparation, then in the full game the discovery, preloading, ordering and loading of mods,
 * followed by game-data initialization and a forced collection. When no failure stops the
 * sequence, it ends by raising onContentLoaded and, if configured, loading a scene. Mod folders
 * come from the persistent data mods directory and from the AssetLoader's Mods paths, and each
 * must contain a desc.json. Disabled names and manual load order are kept in PlayerPrefs. Every
 * load failure goes through OnModError, which sets _loadingModsFailed to end the sequence and
 * raises modError for the UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Harmony;
using LZ4;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

namespace ProjectAutomata {
	/// <summary>
	/// The mod is null when the failure happened before a ModInstance existed. The exception is
	/// null for preload failures that have no exception.
	/// </summary>
	public delegate void ModErrorEventHandler(ModInstance mod, string path, Exception e);

	/// <summary>
	/// The three loaders must sit on the same GameObject, because the lazy refs below resolve them
	/// from this component.
	/// </summary>
	[RequireComponent(typeof(ContentLoader), typeof(AssetLoader), typeof(CodeLoader))]
	public class ModLoader : MonoBehaviour {
		[Serializable]
		public class ContentLoadedEvent : UnityEvent {}

		[Header("Config")]
		public string modLoadPath = "mods/";
		public ContentLoadedEvent onContentLoaded;
		/// <summary>
		/// Set by InitializeSingleton. The static sort comparison and the Harmony postfix both read
		/// it.
		/// </summary>
		public static ModLoader instance = null;
		/// <summary>
		/// allMods holds every preloaded mod. Each preloaded mod is also added to exactly one of
		/// loadedMods, if enabled, or disabledMods.
		/// </summary>
		public List<ModInstance> allMods = new List<ModInstance>();
		public List<ModInstance> loadedMods = new List<ModInstance>();
		public List<ModInstance> disabledMods = new List<ModInstance>();
		/// <summary>
		/// Filled from PlayerPrefs at the start of LoadMods and read only while preloading decides
		/// isEnabled.
		/// </summary>
		private List<string> _disabledModNames = new List<string>();
		/// <summary>
		/// A new read-only wrapper is built on each access.
		/// </summary>
		public ReadOnlyList<string> disabledModNames => new ReadOnlyList<string>(_disabledModNames);

		private LazyComponentRef<ContentLoader> _content;
		private LazyComponentRef<AssetLoader> _assets;
		private LazyComponentRef<CodeLoader> _code;
		public ContentLoader content => _content.Get(this);
		public AssetLoader assets => _assets.Get(this);
		public CodeLoader code => _code.Get(this);
		public HarmonyInstance harmony { get; private set; }
		public bool hasEnabledMods => loadedMods.Count > 0;
		
		/// <summary>
		/// Demo builds skip Harmony and all mod loading.
		/// </summary>
		private bool isFullGameVersion => !GameVersion.Get().demo;

		public GameObject prefabFolder;

		// Post-loading options for scene loading
		public bool loadSceneAfterLoadingFinished = false;
		public int sceneBuildIndex;
		
		// [Debug] Debug settings for this script
		public bool debugSkipRegularModLoading = false;
		public bool debugSkipSteamModLoading = false;

		[Header("Debug")]
		public float loadingProgress = 0f;
		public string loadingProgressText = "";

		public event ModErrorEventHandler modError;

		/// <summary>
		/// Created once in the static constructor and reused by every sort in OrderMods.
		/// </summary>
		private static System.Comparison<ModInstance> loadOrderComparison;
		
		static ModLoader() {
			loadOrderComparison = CompareModLoadOrder;
		}

		/// <summary>
		/// Appends to the given list, or to a pooled list when null; existing entries stay and the
		/// caller owns the result.
		/// </summary>
		public List<ModInstance> GetCurrentlyEnabledMods(List<ModInstance> preAlloc = null) {
			ListPool<ModInstance>.GetIfNull(ref preAlloc);
			foreach(var loadedMod in this.loadedMods) {
				preAlloc.Add(loadedMod);
			}
			return preAlloc;
		}

		/// <summary>
		/// The ordered path goes through OrderMods, which also fills each mod's resolved
		/// dependencies as a side effect.
		/// </summary>
		public List<ModInstance> GetAllCurrentMods(bool ordered = true, List<ModInstance> preAlloc = null) {
			if (ordered) {
				return OrderMods(this.allMods, preAlloc);
			}
			ListPool<ModInstance>.GetIfNull(ref preAlloc);
			foreach (var mod in this.allMods) {
				preAlloc.Add(mod);
			}
			return preAlloc;
		}

		public void DisableMod(ModInstance mod) {
			// Appends the name to the stored comma-separated list, which is read only at the next
			// LoadMods. The change therefore applies after a restart, and the loaded and disabled
			// lists are left unchanged.
			var newDisabledList = PlayerPrefs.GetString(DISABLED_MODS_PPKEY)
			                                 .Split(',')
			                                 .Concat(new[] { mod.description.name });
			PlayerPrefs.SetString(DISABLED_MODS_PPKEY, string.Join(",", newDisabledList));
			mod.isEnabled = false;
		}

		public void EnableMod(ModInstance mod) {
			// Drops every occurrence of the name from the stored list.
			var newDisabledList = PlayerPrefs.GetString(DISABLED_MODS_PPKEY)
			                                 .Split(',')
			                                 .Where(x => x != mod.description.name);
			PlayerPrefs.SetString(DISABLED_MODS_PPKEY, string.Join(",", newDisabledList));
			mod.isEnabled = true;
		}

		public void SetModOrder(List<ModInstance> orderedMods) {
			for (int i = 0; i < orderedMods.Count; i++) {
				var mod = orderedMods[i];
				// mods that depend on other mods should never have their manual load order saved
				if(mod.dependencies.Count != 0) continue;
				
				// The saved value is the index in the given list, so skipped dependent mods leave
				// gaps: [A, B with deps, C] stores A=0 and C=2.
				PlayerPrefs.SetInt($"ModOrder_{mod.description.name}", i);
			}
		}

		/// <summary>
		/// Returns -1 for a mod with no saved order, which puts it ahead of every saved mod when
		/// sorted.
		/// </summary>
		public int GetModOrder(ModInstance mod) => PlayerPrefs.GetInt($"ModOrder_{mod.description.name}", -1);

		private void Start() {
			StartCoroutine(_Start());
		}

		private const string DISABLED_MODS_PPKEY = "ProjectAutomata.ModLoader.DISABLED_MODS_PPKEY";

		private IEnumerator _Start() {
			yield return new WaitForSecondsRealtime(0.1f);
			// A second loader destroys itself here and ends its coroutine before loading anything.
			if (!InitializeSingleton()) {
				yield break;
			}

			if (isFullGameVersion) {
				loadingProgressText = "Initializing Modding API";
				yield return null;
				harmony = HarmonyInstance.Create("com.riseofindustry.allarel");
			}
			
			var sw = Stopwatch.StartNew();
			
			loadingProgressText = "Pre-loading Game Assets";
			yield return null;
			assets.Prepare();

			if (isFullGameVersion) {
				_loadingModsFailed = false;
				// The outer coroutine waits until LoadMods has fully finished, including any early
				// yield break.
				yield return StartCoroutine(LoadMods());
				// The fact we're using instances on coroutines means that
				// a little flag won't work here.
				if (_loadingModsFailed) {
					yield break;
				}
			}

			loadingProgressText = "Initializing Game";
			yield return null;
			// Game data is initialized only after every enabled mod has loaded, or directly after
			// asset preparation in the demo.
			GameData.instance.OnGameDataLoaded();
			if (isFullGameVersion) {
				HarmonyTest();
			}

			loadingProgressText = "Freeing Up Memory";
			loadingProgress = 0.95f;
			yield return null;
			// Forces a blocking, compacting collection across all generations before reporting
			// ready.
			GC.Collect(int.MaxValue, GCCollectionMode.Forced, true, true);

			sw.Stop();
			Debug.Log($"Mod loading done after {sw.Elapsed.TotalMilliseconds}");

			onContentLoaded.Invoke();
			loadingProgressText = "Ready!";
			loadingProgress = 1f;
			yield return null;
			
			if (loadSceneAfterLoadingFinished) {
				// Runs one frame after progress reaches 1 and the text reads "Ready!".
				SceneManager.LoadScene(sceneBuildIndex);
			}
		}

		private bool InitializeSingleton() {
			// ReferenceEquals avoids Unity's overloaded null check, so an instance that is
			// destroyed but still referenced still counts as existing.
			if (!ReferenceEquals(instance, null)) {
				Debug.LogWarning("Singleton pattern violation on ModLoader! Destroying new instance...");
				Destroy(gameObject);
				return false;
			}

			instance = this;
			// The loader and its loaded mod components persist across scene loads.
			DontDestroyOnLoad(gameObject);
			return true;
		}

		private IEnumerator LoadMods() {
			_disabledModNames.AddRange(PlayerPrefs.GetString(DISABLED_MODS_PPKEY).Split(','));
			// The mods folder under persistentDataPath is made on the first run; backslashes
			// become slashes so both sources use the same separator.
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.persistentDataPath, modLoadPath));
			List<string> modFolders = 
				(from subdirectory in 
				 System.IO.Directory.GetDirectories(System.IO.Path.Combine(Application.persistentDataPath, modLoadPath)) 
				 select subdirectory.Replace("\\", "/")).ToList();

			// PathConverter receives a file name, a string built from the Unity and application
			// versions, and assets.Mods. Each path it yields is converted to an actual path.
			// Missing folders are skipped quietly, and folders without desc.json are logged and
			// skipped, so neither stops loading.
			foreach (var path in PathConverter.GetOrGenerate("mods.lz4", $"{Application.unityVersion}_{Application.version}", assets.Mods)) {
				var covertedPath = assets.ConvertToActualPath(path);
				if (!Directory.Exists(covertedPath)) continue;
				if(!File.Exists(System.IO.Path.Combine(covertedPath, "desc.json"))) {
					Debug.LogError($"Skipped {System.IO.Path.GetFileName(covertedPath)} because Steam mod has no desc file");
					continue;
				}

				modFolders.Add(covertedPath);
			}

			foreach (var modPath in modFolders) {
				// A frame is yielded after each successful preload, and the first failed folder
				// ends all mod loading.
				if(PreLoadMod(modPath, out var result)) {
					yield return null;
					continue;
				}

				Debug.LogError($"Failed to preload mod in {modPath}! result: {result}");
				_loadingModsFailed = true;
				// A description that failed to parse was reported with its exception already.
				if(result != ModPreLoadingResult.DESCRIPTION_PARSING_ERROR) { OnModError(null, modPath, null); }
				yield break;
			}
			
			// Ordering before loading puts independent mods by saved order first, followed by
			// dependent mods after their dependencies.
			OrderModsInPlace(loadedMods);

			foreach (var modInstance in loadedMods) {
				// Clears each mod's component list so it holds only the Mod components that
				// LoadCode adds below.
				modInstance.mods.Clear();
			}
		
			foreach (var mod in loadedMods) {
				try {
					LoadMod(mod.modPath, mod);
				} catch (Exception ex) {
					// A throwing mod stops the rest from loading and, in non-debug builds, is
					// disabled for the next launch.
					OnModError(mod, mod.modPath, ex);
					yield break;
				}

				yield return null;
			}

			yield return null;
		}

		private bool _loadingModsFailed = false;

		/// <summary>
		/// Patches HarmonyHello with a prefix and a postfix, applies attribute patches from this
		/// assembly, and then calls it. The log shows the prefix message, the original message and
		/// the list of patched methods.
		/// </summary>
		private void HarmonyTest() {
			var targetMethod = typeof(ModLoader).GetMethod(nameof(HarmonyHello), BindingFlags.Instance | BindingFlags.NonPublic);
			var prefix = typeof(ModLoader).GetMethod(nameof(HarmonyHelloPrefix));
			var postfix = typeof(ModLoader).GetMethod(nameof(HarmonyHelloPost));
			harmony.Patch(targetMethod, new HarmonyMethod(prefix), new HarmonyMethod(postfix));

			// test for attribute harmony later
			harmony.PatchAll(typeof(ModLoader).Assembly);
			HarmonyHello();
		}

		private void OnModError(ModInstance mod, string path, Exception e) {
			if (e != null) Debug.LogException(e);
			// Only non-debug builds persist the disable, and only when a ModInstance is known.
			if (!Debug.isDebugBuild && mod != null) {
				DisableMod(mod);
			}
			_loadingModsFailed = true;
			modError?.Invoke(mod, path, e);
		}

		public static void HarmonyHelloPrefix() {
			Debug.Log("Harmony says hello!");
		}

		public static void HarmonyHelloPost() {
			string methods = "Methods patched by harmony: ";
			string delimier = ",";
			// Reads the static instance, so it only works after InitializeSingleton has run and
			// harmony has been created.
			var patched = instance.harmony.GetPatchedMethods();
			Debug.Log(methods + string.Join(delimier, patched.Select<MethodBase, string>((m) => m.ToString()).ToArray()));
		}

		private void HarmonyHello() {
			Debug.Log("Harmony loaded!");
		}

		/// <summary>
		/// Splits mods into those without declared dependencies and those with them. Dependency
		/// names are resolved against loadedMods only, so a disabled or absent dependency is logged
		/// and left out. The result lists independent mods sorted by saved order, then dependent
		/// mods in topological order.
		/// </summary>
		public List<ModInstance> OrderMods(List<ModInstance> mods, List<ModInstance> preAlloc = null) {
			ListPool<ModInstance>.GetIfNull(ref preAlloc);
			var independentMods = ListPool<ModInstance>.Get();
			var dependentMods = ListPool<ModInstance>.Get();
			try {
				foreach (var mod in mods) {
					if(mod.description.dependencies.Length == 0) {
						independentMods.Add(mod);
						continue;
					}
					
					foreach (var dependencyName in mod.description.dependencies) {
						ModInstance dependency = null;
						// Searches loadedMods, not the mods argument, even when ordering allMods.
						foreach (var loadedMod in loadedMods) {
							if (loadedMod.description.name.Equals(dependencyName)) {
								dependency = loadedMod;
								break; // get out of the loop!
							}
						}

						if (dependency == null) {
							Debug.LogError($"Couldnt resolve mod dependency for {dependencyName} on {mod.description.name}");
						} else if (!mod.dependencies.Contains(dependency)) {
							mod.dependencies.Add(dependency);
						}
					}
					
					dependentMods.Add(mod);
				}

				// Except removes any independent mod that the topological sort returns as a
				// dependency, so it appears only once, in the independent block.
				dependentMods = TopologicalSort.TSort(dependentMods, (mod) => mod.dependencies, true).Except(independentMods).ToList();
				// Saved orders A=2, B unsaved (-1) and C=0 sort to B, C, A. List.Sort is not
				// stable for equal values.
				independentMods.Sort(loadOrderComparison); // order independent mods by their saved load order

				foreach (var independentMod in independentMods) {
					preAlloc.Add(independentMod);
				}
				
				foreach (var dependentMod in dependentMods) {
					preAlloc.Add(dependentMod);
				}

				return preAlloc;
			}
			finally {
				// The temporary lists go back to the pool even when an exception escapes. preAlloc
				// is returned to the caller instead.
				ListPool<ModInstance>.Return(independentMods);
				ListPool<ModInstance>.Return(dependentMods);
			}
		}

		public void OrderModsInPlace(List<ModInstance> mods) {
			// OrderMods takes a pooled list here, which is copied back into mods and then returned
			// to the pool.
			var preAlloc = OrderMods(mods);
			mods.Clear();
			foreach (var mod in preAlloc) {
				mods.Add(mod);
			}
			ListPool<ModInstance>.Return(preAlloc);
		}

		private static int CompareModLoadOrder(ModInstance x, ModInstance y) {
			// Reads the static instance, so sorting needs the singleton to be set.
			return instance.GetModOrder(x).CompareTo(instance.GetModOrder(y));
		}
		
		private bool PreLoadMod(string path, out ModPreLoadingResult result) {
			string descFilePath = System.IO.Path.Combine(path, "desc.json");
			if (!File.Exists(descFilePath)) {
				Debug.LogErrorFormat("Mod without mod description in {0}! Aborting load...", path);
				result = ModPreLoadingResult.DESCRIPTION_JSON_NOT_FOUND;
				return false;
			}

			ModDesc modDesc;
			try {
				modDesc = JsonConvert.DeserializeObject<ModDesc>(File.ReadAllText(descFilePath));
			}
			catch (Exception e) {
				// Reported here with its exception, which is why LoadMods skips a second report
				// for this result.
				OnModError(null, path, e);
				result = ModPreLoadingResult.DESCRIPTION_PARSING_ERROR;
				return false;
			}
			
			var modInstance = new ModInstance {
				modPath = path,
				description = modDesc,
				isEnabled = !this._disabledModNames.Contains(modDesc.name)
			};
			allMods.Add(modInstance);
			
			if(modInstance.isEnabled) { loadedMods.Add(modInstance); }
			else { disabledMods.Add(modInstance); }

			result = ModPreLoadingResult.SUCCEEDED;
			return true;
		}
		
		private enum ModPreLoadingResult {
			SUCCEEDED,
			DESCRIPTION_JSON_NOT_FOUND,
			DESCRIPTION_PARSING_ERROR
		}

		/// <summary>
		/// Loads code, then assets, then content, each only if its subfolder exists.
		/// </summary>
		private void LoadMod(string path, ModInstance modInstance) {
			var pathCode = System.IO.Path.Combine(path, "code");
			var pathAssets = System.IO.Path.Combine(path, "assets");
			var pathContent = System.IO.Path.Combine(path, "content");
			var hasCode = Directory.Exists(pathCode);
			var hasAssets = Directory.Exists(pathAssets);
			var hasContent = Directory.Exists(pathContent);
			if (hasCode) {
				LoadCode(pathCode, modInstance);
			}

			if (hasAssets) {
				LoadAssets(pathAssets, modInstance);
			}

			if (hasContent) {
				LoadContent(pathContent, modInstance);
			}
		}

		private void LoadAssets(string path, ModInstance modInstance) {
			// Only top-level files are queued, and the queue is flushed once per mod.
			var files = Directory.GetFiles(path);
			foreach (var file in files) {
				assets.QueueLoad(file);
			}
			assets.FlushQueue();
		}

		private void LoadContent(string path, ModInstance modInstance) {
			// Every mod's content files are bracketed by StartLoadingMod and FinishLoadingMod, and
			// only files with an exact ".json" extension are passed on.
			content.StartLoadingMod();
			var files = Directory.GetFiles(path);
			foreach (var file in files) {
				if (System.IO.Path.GetExtension(file).Equals(".json")) {
					content.LoadContent(file);
				}
			}
			content.FinishLoadingMod();
		}

		private void LoadCode(string path, ModInstance modInstance) {
			var types = ListPool<Type>.Get();
			var files = Directory.GetFiles(path);
			foreach (var file in files) {
				if (System.IO.Path.GetExtension(file).Equals(".dll")) {
					// Each type LoadDLL puts into the list is added as a component on this
					// GameObject, recorded in modInstance.mods, and notified through
					// OnModWasLoaded.
					code.LoadDLL(file, types);
					foreach (var type in types) {
						var modComp = gameObject.AddComponent(type) as Mod;
						modInstance.mods.Add(modComp);
						modComp.OnModWasLoaded();
					}

					// Cleared so the next DLL's type list starts empty.
					types.Clear();
				}
			}
			ListPool<Type>.Return(types);
		}
	}
}
