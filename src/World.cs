/*
 * Holds the single scene-wide world: it sizes the tile grid, exposes its per-topic components
 * through LazyComponentRef fields and static shortcuts, and builds the world through chained
 * enumerators that report WorldLoadState progress. PrepareWorld has to run first, because it sets
 * the static size fields and tile direction offsets that Generate, GenerateMeshes and
 * FinishInitialization rely on. FinishInitialization then marks the world ready and notifies
 * listeners in a fixed order. Tile changes go through UpdateTile into a per-frame pending set
 * where masks are OR-merged, and Update later passes each pending tile to every WorldComponent and
 * to onWorldTileUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ProjectAutomata.Events;
using UnityEngine;
using Random = UnityEngine.Random;
using Thread = System.Threading.Thread;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Delegate = System.Delegate;

namespace ProjectAutomata
{
	public partial class World : MonoBehaviour
	{
		// Called when a tile update has occurred.
		public event Action<int, WorldUpdateMask> onWorldTileUpdated;

		/// <summary>
		/// Supplies the title and button text for the dialog opened when generation fails.
		/// </summary>
		public GeneralLocalizations generalLocalizations;

		// The game version string that was used where this savegame was created.
		// It may or may not be compatible with the current game.
		[NonSerialized]
		public string creationSavegameBuild;

		/// <summary>
		/// Must be set before PrepareWorld; its value is passed to every prepared,
		/// terrain-generated and ready listener.
		/// </summary>
		public bool isLoadedFromSavegame { get; set; }

		// Specifies if the world has finished generating - separate from the "loading" state, as that is concerned with rendering. 
		public bool isWorldReady { get; private set; }

		/// <summary>
		/// Side length in tiles. PrepareWorld copies it into the static Size and derives
		/// RegionCount and SizeIndex from it, so changing it after that call has no effect on those
		/// fields.
		/// </summary>
		[Header("Generation")]
		[Range(32, 4096)]
		public int size = 64; // Might be overriden on generation because of user input.

		/// <summary>
		/// Seeded in Generate or restored from savegame state in LoadSavegame; FinishInitialization
		/// falls back to a time-based seed only if it is still null.
		/// </summary>
		public System.Random deterministicRandom;

		/// <summary>
		/// Set to the thread that calls PrepareWorld; until then the instance getter treats every
		/// thread as the main thread.
		/// </summary>
		private static Thread mainThread;
		private static World _instance;
		public static World instance
		{
			get
			{
				// If we're on a different thread then the main thread only the instance reference is valid, the field can't be modified.
				if (mainThread != null && Thread.CurrentThread != mainThread)
					return _instance;

				// On the main thread a null reference triggers FindObjectOfType at most once per
				// frame, because lastInstanceCheckFrame is stamped with the current frame on each
				// call; a second call in the same frame returns null without searching.
				if (_instance == null)
					if (lastInstanceCheckFrame == -1 || Time.frameCount != lastInstanceCheckFrame)
						_instance = FindObjectOfType<World>();
				lastInstanceCheckFrame = Time.frameCount;
				return _instance;
			}
		}

		/// <summary>
		/// Static copies set by PrepareWorld: Size is the side length and SizeIndex the tile count,
		/// e.g. size 64 gives 4096 tiles indexed 0 to 4095.
		/// </summary>
		public static int Size;
		public static int SizeIndex;

		#region Regions
		/// <summary>
		/// RegionCount is size / 32 with integer division, so size 64 gives 2 regions per side and
		/// size 100 gives 3.
		/// </summary>
		public const int REGION_SIZE = 32;
		public const int REGION_SIZE_PLUS_1 = 33;
		/// <summary>
		/// 33 squared and 32 squared respectively.
		/// </summary>
		public const int REGION_SIZE_PLUS_1_BY_2 = 1089;
		public const int REGION_SIZE_BY_2 = 1024;
		public static int RegionCount;
		#endregion

		#region Levels
		public const byte BaseLevel = 12;
		#endregion

		#region Terraforming
		/// <summary>
		/// Each static shortcut like this one goes through instance first, so it carries the same
		/// main-thread lookup rules as that getter.
		/// </summary>
		public static Terraforming Terraforming
		{
			get { return instance.terraforming; }
		}
		private LazyComponentRef<Terraforming> _terraforming = new LazyComponentRef<Terraforming>();
		public Terraforming terraforming
		{
			get
			{
				return _terraforming.Get(this);
			}
		}
		#endregion

		#region Resource Nodes
		public static WorldResourceNodes ResourceNodes
		{
			get { return instance.resourceNodes; }
		}
		private LazyComponentRef<WorldResourceNodes> _resourceNodes = new LazyComponentRef<WorldResourceNodes>();
		public WorldResourceNodes resourceNodes
		{
			get
			{
				return _resourceNodes.Get(this);
			}
		}
		#endregion

		#region Block
		public static WorldBlock Block
		{
			get { return instance.block; }
		}

		private LazyComponentRef<WorldBlock> _block = new LazyComponentRef<WorldBlock>();
		public WorldBlock block
		{
			get
			{
				return _block.Get(this);
			}
		}
		#endregion

		#region Water
		public static WorldWater Water
		{
			get { return instance.water; }
		}

		private LazyComponentRef<WorldWater> _water = new LazyComponentRef<WorldWater>();
		public WorldWater water
		{
			get
			{
				return _water.Get(this);
			}
		}
		#endregion

		#region Visuals
		public static WorldVisuals Visuals
		{
			get { return instance.visuals; }
		}

		private LazyComponentRef<WorldVisuals> _visuals = new LazyComponentRef<WorldVisuals>();
		public WorldVisuals visuals
		{
			get
			{
				return _visuals.Get(this);
			}
		}
		#endregion
		#region Height
		public static WorldHeight Height
		{
			get { return instance.height; }
		}

		private LazyComponentRef<WorldHeight> _height = new LazyComponentRef<WorldHeight>();
		public WorldHeight height
		{
			get 
			{
				return _height.Get(this);
			}
		}
		#endregion
		#region Biomes
		public static WorldBiomes Biomes
		{
			get { return instance.biomes; }
		}

		private LazyComponentRef<WorldBiomes> _biomes = new LazyComponentRef<WorldBiomes>();
		public WorldBiomes biomes
		{
			get
			{
				return _biomes.Get(this);
			}
		}
		#endregion
		#region Collider
		public static WorldCollider Collider
		{
			get
			{
				return instance.collider;
			}
		}

		private LazyComponentRef<WorldCollider> _collider = new LazyComponentRef<WorldCollider>();
		public WorldCollider collider
		{
			get
			{
				return _collider.Get(this);
			}
		}
		#endregion
		#region Networks
		public static WorldNetworks Networks
		{
			get
			{
				return instance.networks;
			}
		}

		private LazyComponentRef<WorldNetworks> _networks = new LazyComponentRef<WorldNetworks>();
		public WorldNetworks networks
		{
			get
			{
				return _networks.Get(this);
			}
		}
		#endregion

		/// <summary>
		/// Set by Generate from its seed argument.
		/// </summary>
		public static int seed { get; private set; }


		/// <summary>
		/// Calls Get on every component reference except _networks, so that they are resolved
		/// before PrepareWorld notifies the components.
		/// </summary>
		private void InitComponentRefs()
		{
			_collider.Get(this);
			_biomes.Get(this);
			_height.Get(this);
			_visuals.Get(this);
			_water.Get(this);
			_block.Get(this);
			_resourceNodes.Get(this);
			_terraforming.Get(this);
		}

		[Header("Debug")]
		public string worldName;

		WorldComponent[] _components;
		/// <summary>
		/// Fetched once on first access and then cached, so WorldComponents added after that are
		/// not reached by Update.
		/// </summary>
		WorldComponent[] components
		{
			get
			{
				if (_components == null)
					_components = GetComponents<WorldComponent>();
				return _components;
			}
		}

		/// <summary>
		/// Stamps the calling thread as mainThread, fixes the static grid sizes and builds the
		/// neighbour offset tables for a flat index where one step north is -size. It then calls
		/// OnPrepareWorld on each WorldComponent, followed by OnWorldPrepared on each
		/// IWorldPreparedListener.
		/// </summary>
		public void PrepareWorld()
		{
			InitComponentRefs();

			RegionCount = size / REGION_SIZE;
			Size = size;
			SizeIndex = Size * Size;

			mainThread = Thread.CurrentThread;

			// Order is (North,)East, (South,)West
			Tile.dir4 = new[] { -size, 1, size, -1 };
			// The first four entries repeat dir4; the rest are NE, SW, NW, SE. With size 64, index
			// 65 has north neighbour 1 and south-east neighbour 130.
			Tile.dir8 = new[] { -size, 1, size, -1, -size + 1, size - 1, -size - 1, size + 1 };
			
			// dir8CW walks N, NW, W, SW, S, SE, E, NE, and dir8CCW walks N, NE, E, SE, S, SW, W,
			// NW; both start north.
			Tile.dir8CW = new[] { -size, -size - 1, -1, size - 1, size, size + 1, 1, -size + 1 };
			Tile.dir8CCW = new[] { -size, -size + 1, 1, size + 1, size, size - 1, -1, -size - 1 };

			foreach (var wc in GetComponents<WorldComponent>())
				wc.OnPrepareWorld();

			// FindObjectsOfType only returns active objects, so listeners on inactive objects are
			// not called here.
			var preparedListeners = FindObjectsOfType<MonoBehaviour>().Where(m => m is IWorldPreparedListener).Cast<IWorldPreparedListener>();
			foreach (var wpl in preparedListeners)
				wpl.OnWorldPrepared(isLoadedFromSavegame);
		}

		/// <summary>
		/// Automatic generation of the world. Call World.PrepareWorld first (which also initializes components)
		/// </summary>
		public IEnumerator<WorldLoadState> Generate(GameObject wgComposition, int seed)
		{
			// Unity's overloaded == makes a destroyed World compare equal to null, so the
			// enumerator ends without doing anything.
			if (this == null)
				yield break;

			// One value seeds three things: the static seed, the System.Random used for
			// deterministic logic, and Unity's global Random.
			World.seed = seed;
			deterministicRandom = new System.Random(seed);
			Random.InitState(seed);
			Debug.Log("Seeded WG with " + seed);

			// Add settings components.
			var settingsGo = wgComposition;
			settingsGo.transform.parent = transform;
			// Collects enabled WGBehaviours keyed by their queue. An external wrapper contributes
			// its referenced behaviour only when both the wrapper and the target are enabled,
			// keyed by the wrapper's queue if overrideQueue is set and by the target's own queue
			// otherwise.
			var wgCompositionBehaviours = settingsGo.GetComponents<WGBehaviour>().Where(b => b.enabled).Select(b => new KeyValuePair<int, WGBehaviour>(b.queue, b)).ToList();
			// External behaviours
			wgCompositionBehaviours.AddRange(settingsGo.GetComponents<WGBehaviourExternal>().Where(e => e.enabled && e.external.enabled).Select(e => new KeyValuePair<int, WGBehaviour>(e.overrideQueue ? e.queue : e.external.queue, e.external)));

			// Groups behaviours that share a queue number and sorts the groups ascending, so queue
			// 0 finishes entirely before queue 1 starts; inside a group the collection order above
			// is kept.
			var serializedBehaviours = wgCompositionBehaviours.GroupBy(wgb => wgb.Key).OrderBy(g => g.Key).ToList();

			// Might be used for loading bars etc.
			var executeCount = 0f;

			var actionQueue = new Queue<Action>();

			var lastResult = WGResult.Success();
			foreach (var queue in serializedBehaviours)
			{
				// Progress for group k is k / (groups - 1) * 0.9, so with 5 groups it reads 0,
				// 0.225, 0.45, 0.675 and 0.9.
				yield return new WorldLoadState(string.Format(LocalizedTextTable.instance.managingTheMap, queue.Key), executeCount / (serializedBehaviours.Count - 1f) * 0.9f);

				// Initialize runs on every behaviour of the group before CanBeExecuted filters it.
				// ToArray makes this happen exactly once, here, and not again on each later
				// enumeration.
				var behaviours = queue.Where(behaviour =>
				{
					behaviour.Value.Initialize(this);
					return behaviour.Value.CanBeExecuted();
				}).ToArray();

				// There are three passes per group: every selected behaviour gets PreGenerateQueue
				// before any Generate runs, and PostGenerateQueue runs only after all of them
				// succeed.
				foreach (var behaviour in behaviours)
					behaviour.Value.PreGenerateQueue();
				foreach (var behaviour in behaviours)
				{
					lastResult = behaviour.Value.Generate();
					// A failed Generate stops this group and, through the check below, every later
					// group; PostGenerateQueue is then skipped for this group.
					if (!lastResult.successful)
						break;
					// Main-thread actions are only queued here; they run after all groups have
					// finished and the terrain listeners have been notified.
					var mainThreadActions = behaviour.Value.GetMainThreadActions();
					foreach (var mtAction in mainThreadActions)
					{
						actionQueue.Enqueue(mtAction);
					}
				}
				if (!lastResult.successful)
					break;
				foreach (var behaviour in behaviours)
					behaviour.Value.PostGenerateQueue();
				++executeCount;
			}

			yield return new WorldLoadState(LocalizedTextTable.instance.makingSureTheMapIsOk, 0.9f);

			// On success, terrain-generated listeners run first, then the queued main-thread
			// actions in the order they were collected.
			if (lastResult.successful)
			{
				var generationDoneListeners =
					FindObjectsOfType<MonoBehaviour>()
						.Where(m => m is IWorldTerrainGeneratedListener)
								.Cast<IWorldTerrainGeneratedListener>();
				foreach (var gdl in generationDoneListeners)
					gdl.OnWorldTerrainGenerated(isLoadedFromSavegame);

				foreach (var mtAction in actionQueue)
					mtAction.Invoke();
			}
			else
			{
				// If generation failed, return to main menu.
				ManagerBehaviour<MainMenu>.instance.ReturnToMainMenuImmediately(m =>
				{
					// The callback receives the main menu and opens a dialog showing the failing
					// behaviour's failInfo, with an OK action that does nothing.
					m.dialog.Open(generalLocalizations.worldGen.worldGenFail, lastResult.failInfo, generalLocalizations.ui.ok, null, () => { }, null);
				});
			}
		}

		/// <summary>
		/// Yields a first state at 0, then forwards each state from the visuals mesh generator,
		/// which is built from the current biome array.
		/// </summary>
		public IEnumerator<WorldLoadState> GenerateMeshes()
		{
			yield return new WorldLoadState(LocalizedTextTable.instance.preparingWorld, 0f);
			var meshGen = visuals.GenerateMeshes(biomes.biomes);
			while (meshGen.MoveNext())
				yield return meshGen.Current;
		}

		/// <summary>
		/// savegameUpdater is passed only by the load path. Each yield null gives whoever drives
		/// the enumerator a point to pause between the listener, batching and GC steps.
		/// </summary>
		public IEnumerator<WorldLoadState> FinishInitialization(SavegameUpdaterSystem savegameUpdater = null)
		{
			if (deterministicRandom == null)
			{
				Debug.LogWarning("Deterministic RNG could not be loaded. Using arbitrary seed.");
				deterministicRandom = new System.Random(System.DateTime.Now.Millisecond);
			}

			yield return new WorldLoadState(LocalizedTextTable.instance.placingObjects, 0.9f);

			if (savegameUpdater != null) 
				savegameUpdater.OnWorldReady();

			// Set before any listener runs, so listeners already see true. The order that follows
			// is IWorldReadyListener, then WorldReadyEvent, then ILateWorldReadyListener, then
			// static batching, then a forced GC.
			isWorldReady = true;

			Debug.Log(string.Format("Invoking {0}...", nameof(IWorldReadyListener)));
			yield return null;

			InvokeOnSceneObjects<IWorldReadyListener>(obj => obj.OnWorldBecameReady(isLoadedFromSavegame));

			Debug.Log(string.Format("Done {0}.", nameof(IWorldReadyListener)));

			Debug.Log(string.Format("Dispatching {0}...", nameof(WorldReadyEvent)));
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new WorldReadyEvent(isLoadedFromSavegame));
			Debug.Log(string.Format("Done Dispatching {0}.", nameof(WorldReadyEvent)));

			Debug.Log(string.Format("Invoking {0}...", nameof(ILateWorldReadyListener)));
			yield return null;

			InvokeOnSceneObjects<ILateWorldReadyListener>(obj => obj.OnLateWorldBecameReady(isLoadedFromSavegame));

			Debug.Log(string.Format("Done {0}.", nameof(ILateWorldReadyListener)));

			Debug.Log("Performing Static Batching...");
			yield return null;
			ManagerBehaviour<StaticBatching>.instance.UpdateAllRegions();
			Debug.Log("Done Static Batching.");

			Debug.Log("Running GC...");
			yield return null;

			GC.Collect();
			Debug.Log("Done GC.");
			yield return null;
		}

		/// <summary>
		/// Unlike the FindObjectsOfType scans above, this walks the active scene's root objects and
		/// their children, including inactive ones by default. An exception from one target is
		/// logged and does not stop the rest.
		/// </summary>
		private void InvokeOnSceneObjects<T>(Action<T> action, bool includeInactive = true)
			where T : class
		{
			var scene = SceneManager.GetActiveScene();
			foreach (var root in scene.GetRootGameObjects())
			{
				foreach (var component in root.GetComponentsInChildren<T>(includeInactive))
				{
					try
					{
						action(component);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		/// <summary>
		/// Whichever World awakes last owns the static instance.
		/// </summary>
		public void Awake()
		{
			_instance = this;
		}

		// Tile updating.
		private Dictionary<int, WorldUpdateMask> modifiedTiles = new Dictionary<int, WorldUpdateMask>();
		/// <summary>
		/// The dictionary holds the merged mask for each pending tile, and the list keeps the order
		/// tiles were first flagged, so Update visits each tile once and in that order.
		/// </summary>
		private List<int> modifiedTilesList = new List<int>();

		/// <summary>
		/// Returns early when nothing is pending. Each pending tile goes to every WorldComponent
		/// and then to onWorldTileUpdated, and both collections are cleared afterwards. Count is
		/// read on every pass, so tiles that handlers newly flag during the loop are visited in
		/// this same pass.
		/// </summary>
		public void Update()
		{
			//Tiles that have been modified since the last Update call.
			
			if (modifiedTiles.Count == 0)
				return;

			for (int i = 0; i < modifiedTilesList.Count; i++)
			{
				int tileIndex = modifiedTilesList[i];
				WorldUpdateMask tileUpdateMask = modifiedTiles[tileIndex];

				for (var componentIndex = 0; componentIndex < components.Length; componentIndex++)
				{
					components[componentIndex].OnTileUpdate(tileIndex, tileUpdateMask);
				}

				if (onWorldTileUpdated != null)
					onWorldTileUpdated(tileIndex, tileUpdateMask);
			}

			modifiedTiles.Clear();
			modifiedTilesList.Clear();
		}

		/// <summary>
		/// Notifies all world components that the given tile has changed.
		/// With this call, all tiles surrounding the given tile will also be updated.
		/// </summary>
		public void UpdateTile(int tile, WorldUpdateMask mask)
		{
			// If a tile is pending with mask A and then flagged with B, it is delivered once with
			// A | B.
			WorldUpdateMask currentMask;
			//We only have to remember a tile once per frame
			if (modifiedTiles.TryGetValue(tile, out currentMask))
				modifiedTiles[tile] = currentMask | mask;
			else
			{
				modifiedTilesList.Add(tile);
				modifiedTiles.Add(tile, mask);
			}

			// Neighbours come from x,y coordinates through Tile.Move for directions 0 to 7; any
			// that Tile.IsValid rejects are skipped. Each kept neighbour gets the same mask merged
			// in.
			int x, y;
			Tile.GetCoordinates(tile, out x, out y);
			int dx, dy;
			for (var i = 0; i < 8; i++)
			{
				dx = x;
				dy = y;
				Tile.Move(ref dx, ref dy, i);
				if (Tile.IsValid(dx, dy))
				{
					var index = Tile.GetIndex(dx, dy);
					if (modifiedTiles.TryGetValue(index, out currentMask))
						modifiedTiles[index] = currentMask | mask;
					else
					{
						modifiedTilesList.Add(index);
						modifiedTiles.Add(index, mask);
					}
				}
			}
		}

		/// <summary>
		/// Flags every tile as modified with the given mask, and updates the world if needed.
		/// </summary>
		public void UpdateAllTiles(WorldUpdateMask mask, bool immediately = true)
		{
			// When immediately is true, every tile goes through UpdateTile, which also ORs the
			// mask into its neighbours. Otherwise only tiles not already pending are added, and
			// pending tiles keep their existing mask. Both paths end by calling Update, so the
			// tiles are dispatched right away.
			if (immediately)
			{
				for (int i = 0; i < World.SizeIndex; i++)
				{
					UpdateTile(i, mask);
				}
			}
			else
			{
				for (int i = 0; i < World.SizeIndex; i++)
				{
					if (!modifiedTiles.ContainsKey(i))
					{
						modifiedTiles.Add(i, mask);
						modifiedTilesList.Add(i);
					}
				}
			}
			//and notify the components
			Update();
		}
		/// <summary>
		/// Fits the transform onto the terrain at the specified node, faces the transform's forward vector at the
		/// negative y direction of the slope.
		/// </summary>
		public static void Place(Transform t, int index, bool rotateToSlope = true)
		{
			// Copies the transform's current position and rotation, hands them to _Place, and
			// writes both results back.
			var position = t.position;
			var rotation = t.rotation;
			instance._Place(ref position, ref rotation, index, rotateToSlope);
			t.position = position;
			t.rotation = rotation;
		}

		/// <summary>
		/// Calculates the world position and rotation (using the tangents) for the given tile index.
		/// </summary>
		public static Vector3 PlacePosition(int index, out Quaternion q, bool rotateToSlope = true)
		{
			// Unlike Place, this starts _Place from the origin and an identity rotation instead of
			// a transform's values.
			var position = Vector3.zero;
			var rotation = Quaternion.identity;
			instance._Place(ref position, ref rotation, index, rotateToSlope);
			q = rotation;
			return position;
		}

		public static Vector3 Pos(int index)
		{
			int x = 0, y = 0;
			Tile.GetCoordinates(index, out x, out y);
			return Pos(x, y);
		}

		public static Vector3 Pos(int x, int y)
		{
			return instance._Pos(x,y);
		}

		/// <summary>
		/// Height is the tile's minimum level times levelHeight, clamped to at least waterLevel +
		/// 0.05. For example, level 10 with levelHeight 0.5 gives 5, but with waterLevel 6 the
		/// result is 6.05. Grid y maps to world z, and without a height component the height is 0.
		/// </summary>
		public Vector3 _Pos(int x, int y)
		{
			//We need to clamp to waterLevel because if we're under waterLevel -x and -z will be swapped
			//Add an additional 0.05 to ensure there's no visual clipping of water level.
			return new Vector3(x, height != null ? Mathf.Clamp(height.GetMinHeight(x, y) * height.levelHeight, water.waterLevel + 0.05f, float.MaxValue) : 0f, y);
		}

		/// <summary>
		/// Starts far from any real frame count, so the first main-thread access always tries the
		/// lookup.
		/// </summary>
		private static int lastInstanceCheckFrame = -10000;
	}
}
