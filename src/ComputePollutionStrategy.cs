/*
 * Runs the pollution simulation on the GPU through a ComputeWrapper. CPU-side textures hold
 * per-tile terrain, polluter, traffic and urban-intensity inputs, and each UpdatePollution call
 * dispatches the kernels to advance the pollution frame. OnWorldBecameReady must run first: it
 * builds the wrapper, loads any saved frame, fills the terrain and intensity textures in
 * ScanWorld, and only then enables dispatching. The Register and Remove methods edit pixels in the
 * CPU copies, and the wrapper uploads them at the next dispatch. Queries read either the CPU
 * terrain texture or the latest GPU readback, and OnSavegameSerialize packs the current frame into
 * four 16-bit values per tile.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using Unity.Collections;
using UnityEngine;
using ProjectAutomata;
using System.Collections.Concurrent;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    public class ComputePollutionStrategy : PollutionStrategyBase
    {
        /// <summary>
        /// Names under which textures and numbers are bound to the compute shader by
        /// ComputeWrapper.Dispatch, so each one must match a variable name in the shader.
        /// </summary>
        private const string POLLUTERS_TEXTURE = "Polluters";
        private const string TRAFFIC_TEXTURE = "Traffic";
        private const string TERRAIN_TEXTURE = "Terrain";
        private const string DISTANCE_ATTENUATION = "DistanceAttenuation";
        private const string HEIGHT_FACTOR = "HeightFactor";
        private const string WATER_LEVEL = "WaterLevel";
        private const string TRAFFIC_POLLUTION = "TrafficPollutionAmount";
        private const string TRAFFIC_POLLUTION_INTENSITY = "TrafficPollutionIntensity";
        private const string TRAFFIC_POLLUTION_CUTOFF = "TrafficPollutionCutoff";

        private uint _polluterIdCounter;
        /// <summary>
        /// Created in InitializeComputeHandler and disposed in Cleanup; every query and write below
        /// goes through it.
        /// </summary>
        private ComputeWrapper _computeHandler;
        /// <summary>
        /// Gates UpdatePollution so no dispatch runs before OnWorldBecameReady has finished or
        /// after Cleanup.
        /// </summary>
        private bool _initialized;
        
        // Parameters (To be set in inspector)
        public ComputeShader shader;
        public float distanceAttenuation;
        public float groundCleanupAmount;
        public float waterCleanupAmount;
        public float groundPollutionRate;
        public float waterPollutionRate;
        public float heightFactor;
        public float trafficPollutionAmount;
        public float trafficPollutionCutoff;
        public float urbanAreaTrafficPollutionModifier;
        /// <summary>
        /// Written into the blue channel of every terrain pixel that a scan or cleaner write
        /// touches.
        /// </summary>
        public float cleanupRate = 10f;

        // Runtime variables
        private readonly HashSet<AffectedTile> _cleanerRangeCache = new();

        // Unique tiles that have been registered with a polluter that has a raidus higher than 0, used to remove cleaners properly
        private HashSet<Vector2Int> occupiedPollutionTiles = new HashSet<Vector2Int>();

        /// <summary>
        /// Four values per tile, each a frame channel scaled from 0..1 to 0..65535; it is filled on
        /// save and read back when a savegame is loaded.
        /// </summary>
        [SavegameSerialized]
        private ushort[] _savegamePollution;

        /// <summary>
        /// The latest frame read back from the GPU, as 8-bit colours; it can trail the most recent
        /// dispatch.
        /// </summary>
        public override NativeArray<Color32> nativeData => _computeHandler.resultData;


        /// <summary>
        /// Order matters: the wrapper must exist before ScanWorld writes its textures, and
        /// _initialized must be set before UpdatePollution, or that first dispatch returns early.
        /// </summary>
        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            InitializeComputeHandler(isLoadedFromSavegame);
            ScanWorld();
            _initialized = true;
            UpdatePollution(ManagerBehaviour<TimeManager>.instance.today);
        }

        /// <summary>
        /// Builds the wrapper with its init, main, post-process and import kernels, registers the
        /// input textures, pushes the scalar parameters, and restores the saved frame when loading.
        /// </summary>
        private void InitializeComputeHandler(bool isLoadedFromSavegame)
        {
            _computeHandler = new ComputeWrapper(
                shader,
                World.Size,
                "Init",
                "Pollution",
                new[] {
                    RenderTextureFormat.ARGBHalf, // rgba = [float: pollution, float: itemIndex, empty, empty]
                    RenderTextureFormat.ARGBFloat // fallback format if 2 channel textures are not supported
                },
                "TransferPollution",
                new[]
                {
                    RenderTextureFormat.ARGB32
                },
                "Import",
                TextureFormat.RGBAHalf,
                TextureFormat.ARGB32
            );

            // Each candidate format is tried in order and the first one the GPU supports is used.
            // WritePolluter stores the rate in red and the first tile's index in green.
            _computeHandler.RegisterTexture(POLLUTERS_TEXTURE, new[] {
                TextureFormat.RGFloat,
                TextureFormat.RGBAFloat,
                TextureFormat.RGHalf,
                // Fallback formats
                TextureFormat.RGBAHalf,
                TextureFormat.RGBA32,
                TextureFormat.ARGB32
            });

            // ScanWorld fills the channels as red = max height, green = cleaning amount, blue =
            // cleanupRate and alpha = pollution rate.
            _computeHandler.RegisterTexture(TERRAIN_TEXTURE, new[] {
                TextureFormat.RGBAFloat,
                TextureFormat.RGBAHalf,
                // Fallback formats
                TextureFormat.RGBA32,
                TextureFormat.ARGB32
            });

            // Filled wholesale from raw traffic values by SetTrafficData.
            _computeHandler.RegisterTexture(TRAFFIC_TEXTURE, new[] {
                // Accepts min of 1 channel
                TextureFormat.RFloat,
                TextureFormat.RHalf,
                TextureFormat.Alpha8
            });

            // Filled once by ScanWorld with 1 per tile, or urbanAreaTrafficPollutionModifier
            // inside a settlement's urban area.
            _computeHandler.RegisterTexture(TRAFFIC_POLLUTION_INTENSITY, new[] {
                // Accepts min of 1 channel
                TextureFormat.RFloat,
                TextureFormat.RHalf,
                TextureFormat.Alpha8
            });

            // Falloff and traffic amount are scaled by the difficulty settings here, once, so a
            // later difficulty change does not reach the shader until the handler is rebuilt.
            _computeHandler.SetNumber(DISTANCE_ATTENUATION, distanceAttenuation * GameParametersManager.instance.difficulty.pollutionFalloff);
            _computeHandler.SetNumber(HEIGHT_FACTOR, heightFactor);
            // This is the same 12 that the CPU-side height tests below use when they classify a
            // tile as water.
            _computeHandler.SetNumber(WATER_LEVEL, 12f);
            _computeHandler.SetNumber(TRAFFIC_POLLUTION, trafficPollutionAmount * GameParametersManager.instance.difficulty.pollutionIntensity);
            _computeHandler.SetNumber(TRAFFIC_POLLUTION_CUTOFF, trafficPollutionCutoff);

            // Import data if loaded from a savegame
            if (isLoadedFromSavegame)
            {
                // Requires _savegamePollution to hold four entries per tile. For example, tile 3
                // reads entries 12 to 15.
                var importData = new Color[World.SizeIndex];
                for (var i = 0; i < importData.Length; i++)
                {
                    var savegameIndex = i * 4;
                    importData[i] = new Color(
                        _savegamePollution[savegameIndex    ] / 65535f, 
                        _savegamePollution[savegameIndex + 1] / 65535f, 
                        _savegamePollution[savegameIndex + 2] / 65535f, 
                        _savegamePollution[savegameIndex + 3] / 65535f
                    );
                }
                // The import kernel writes into the front buffer, which the next Dispatch reads as
                // its input frame.
                _computeHandler.ImportFrame(importData);
            }
        }

        /// <summary>
        /// The passive cleaning provided by the terrain
        /// </summary>
        public override void OnWorldTileUpdated(int tile, WorldUpdateMask mask)
        {
            // Acts only when every bit of VISUALS is set in the mask.
            if ((mask & WorldUpdateMask.VISUALS) == WorldUpdateMask.VISUALS)
            {
                var coords = Tile.GetCoordinatesVector(tile);
                var terrainData = _computeHandler.ReadPixel(TERRAIN_TEXTURE, coords);

                var height = World.Height.GetMaxHeight(tile);
                var clean = terrainData.g;

                // Compares the height stored in the red channel at the last scan or update with
                // the tile's current max height, using the same threshold of 12.
                var isWater = (byte)terrainData.r < 12;
                var currentlyLand = World.Height.GetMaxHeight(coords.x, coords.y) < 12;

                // Calculate the difference between the previous and current passive cleaning values depending the terrain types
                float diff;
                // If the current height is below 12 and the stored one is not, the cleaning
                // channel gains waterCleanupAmount minus groundCleanupAmount. The reverse case
                // adds the opposite difference, and otherwise nothing changes.
                if (currentlyLand && !isWater) diff = waterCleanupAmount - groundCleanupAmount;
                else if (!currentlyLand && isWater) diff = groundCleanupAmount - waterCleanupAmount;
                else diff = 0f;

                // The current height goes back into red, so the next update compares against it
                // and the adjustment is not applied twice.
                _computeHandler.WritePixel(TERRAIN_TEXTURE, coords, new Color(height, clean + diff, terrainData.b, terrainData.a));
            }
        }

        /// <summary>
        /// Returns only the terrain's base cleaning, without cleaners. Below height 12 it is
        /// waterCleanupAmount, otherwise groundCleanupAmount.
        /// </summary>
        public override float GetPassiveCleaning(int x, int y)
        {
            var isWater = World.Height.GetMaxHeight(x, y) < 12;
            var diff = !isWater ? groundCleanupAmount : waterCleanupAmount;
            return diff;
        }

        public override float GetPollution(int x, int y)
        {
            // The index is row-major, matching the layout of the readback data.
            var index = y * World.Size + x;
            var nativeDataCount = _computeHandler.resultData.Length;
            // Returns 0 when the index lies beyond the data read back so far. Otherwise the 8-bit
            // red value is mapped to 0..1; for example, r = 128 gives about 0.502.
            return nativeDataCount <= index ? 0f : _computeHandler.resultData[index].r / 255f;
        }

        public override float GetCleaning(int x, int y)
        {
            // Reads the CPU copy of the terrain texture, so it already reflects cleaner writes
            // that have not yet been dispatched.
            return !Tile.IsValid(x, y) ? 0f : _computeHandler.ReadPixel(TERRAIN_TEXTURE, new Vector2Int(x, y)).g;
        }

        public override Texture GetTexture()
        {
            return _computeHandler.resultTexture;
        }

        /// <summary>
        /// Polluters are keyed only by their first tile, so a second registration whose first tile
        /// is already taken logs an error and is dropped. An empty list throws on the [0] access.
        /// </summary>
        public override void RegisterPolluter(List<Vector2Int> affectedTiles, float rate)
        {
            if (occupiedPollutionTiles.Contains(affectedTiles[0]))
            {
                Debug.LogError("ERROR trying to register polluter, there is already a polluter registered at the same tiles");
                return;
            }

            // RemovePolluter frees this key, so register and remove calls must pass lists that
            // start with the same tile.
            occupiedPollutionTiles.Add(affectedTiles[0]);

            WritePolluter(affectedTiles, rate);
        }

        /// <summary>
        /// Adds the amount with radial falloff. RemoveCleaner undoes it by writing the same falloff
        /// with a negated amount.
        /// </summary>
        public override void RegisterCleaner(List<Vector2Int> affectedTiles, int radius, float amount, PollutionManager.Terrain terrain)
        {
            WriteCleanup(affectedTiles, radius, amount, terrain);
        }

        /// <summary>
        /// The subtraction matches the earlier addition only if the tiles, radius, terrain flags
        /// and water layout are unchanged, because the tile set is recomputed from the current
        /// water map.
        /// </summary>
        public override void RemoveCleaner(List<Vector2Int> affectedTiles, int radius, float amount, PollutionManager.Terrain terrain)
        {
            WriteCleanup(affectedTiles, radius, -amount, terrain);
        }

        /// <summary>
        /// Adds the full amount to one tile, with no falloff, and floors the result at 0.
        /// </summary>
        public override void RegisterCleanerSingleTile(Vector2Int coord, float amount)
        {
            var terrainData = _computeHandler.ReadPixel(TERRAIN_TEXTURE, coord);
            _computeHandler.WritePixel(TERRAIN_TEXTURE, coord, new Color(terrainData.r, Mathf.Max(RoundToZero(terrainData.g + amount), 0), cleanupRate, terrainData.a));
        }

        public override void RemoveOneTileCleaner(Vector2Int coord, float amount)
        {
            var terrainData = _computeHandler.ReadPixel(TERRAIN_TEXTURE, coord);
            _computeHandler.WritePixel(TERRAIN_TEXTURE, coord, new Color(terrainData.r, Mathf.Max(RoundToZero(terrainData.g - amount), 0), cleanupRate, terrainData.a));
        }

        /// <summary>
        /// Black zeroes both the rate and the item index on every tile of the polluter.
        /// </summary>
        public override void RemovePolluter(List<Vector2Int> affectedTiles)
        {
            foreach (var tile in affectedTiles)
            {
                _computeHandler.WritePixel(POLLUTERS_TEXTURE, tile, Color.black);
            }

            occupiedPollutionTiles.Remove(affectedTiles[0]);
        }

        /// <summary>
        /// Raw bytes are copied into the CPU texture and reach the GPU at the next Dispatch.
        /// </summary>
        public override void SetTrafficData(NativeArray<float> trafficData)
        {
            _computeHandler.SetTextureData(TRAFFIC_TEXTURE, trafficData);
        }

        /// <summary>
        /// Clearing _initialized turns later UpdatePollution calls into no-ops.
        /// </summary>
        public override void Cleanup()
        {
            if (_computeHandler != null)
                _computeHandler.Dispose();
            _computeHandler = null;
            _initialized = false;
        }

        public override void UpdatePollution(GameDate gd)
        {
            if(_initialized == false)
                return;

            // The day count is handed to the shader as a float, and Dispatch then advances one
            // pollution step.
            _computeHandler.SetNumber("Day", gd.CountDays());
            _computeHandler.Dispatch();
        }

        private void WritePolluter(List<Vector2Int> affectedTiles, float rate)
        {
            // Every pixel of a polluter carries the tile index of its first tile in green, so all
            // of its tiles share one identifier.
            var itemIndex = Tile.GetIndex(affectedTiles?[0] ?? Vector2Int.zero);
            foreach (var tile in affectedTiles)
            {
                _computeHandler.WritePixel(POLLUTERS_TEXTURE, tile, new Color(rate, itemIndex, 0, 0));
            }
        }

        private void WriteCleanup(List<Vector2Int> affectedTiles, int radius, float amount, PollutionManager.Terrain terrain)
        {
            // The returned set is the shared cache, so it must be consumed before
            // GetAllAffectedTiles is called again.
            var cleaningTiles = GetAllAffectedTiles(affectedTiles, radius, terrain);
            foreach (var cleaningTile in cleaningTiles)
            {
                var terrainData = _computeHandler.ReadPixel(TERRAIN_TEXTURE, cleaningTile.position);
                // Falloff falls linearly from 1 at the centre to 0 at the radius. For example,
                // radius 4, distance 2 and amount 10 give 1 - 0.5 = 0.5, which adds 5.
                var distanceFalloff = 1 - Mathf.Clamp01(cleaningTile.distance / radius);
                // Cleaning is floored at 0, so removing a cleaner never drives a tile negative.
                // Red and alpha are kept, and blue is reset to cleanupRate.
                _computeHandler.WritePixel(TERRAIN_TEXTURE, cleaningTile.position, new Color(terrainData.r, Mathf.Max(RoundToZero(terrainData.g + amount * distanceFalloff), 0), cleanupRate, terrainData.a));
            }
        }

        /// <summary>
        /// Does the same work as WriteCleanup, but edits a CPU colour array indexed by tile index
        /// instead of the wrapper's texture.
        /// </summary>
        private void WriteCleanupRaw(List<Vector2Int> affectedTiles, int radius, float amount, PollutionManager.Terrain terrain, Color[] rawData)
        {
            var cleaningTiles = GetAllAffectedTiles(affectedTiles, radius, terrain);
            foreach (var cleaningTile in cleaningTiles)
            {
                var index = Tile.GetIndex(cleaningTile.position);
                var terrainData = rawData[index];
                var distanceFalloff = 1 - Mathf.Clamp01(cleaningTile.distance / radius);
                rawData[index] = new Color(terrainData.r, Mathf.Max(RoundToZero(terrainData.g + amount * distanceFalloff), 0), cleanupRate, terrainData.a);
            }
        }
        
        /// <summary>
        /// Snaps values that are approximately zero to exactly 0, so leftover float error from an
        /// add-then-remove pair does not linger as a tiny amount of cleaning.
        /// </summary>
        private float RoundToZero(float val) {
            if (Mathf.Approximately(val, 0))
            {
                val = 0f;
            }
            return val;
        }

        /// <summary>
        /// Builds the whole terrain texture and the urban-intensity buffer from the current world
        /// in one parallel pass, then uploads both.
        /// </summary>
        private void ScanWorld()
        {
            var stopwatch = Stopwatch.StartNew();

            // 1. INitialiseren
            var terrainData = new Color[World.SizeIndex];
            // Uninitialised memory is acceptable because the loop writes every index.
            var distanceData = new NativeArray<float>(World.SizeIndex, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
            // Maps each resource prefab that has a single-tile cleaner component to that
            // component, so the per-tile lookup is a dictionary hit.
            var cleanerPrefabs = GameData.instance.GetAssets<ResourceNode>().Where(rn => rn.GetComponent<ResourcePollutionCleanerSingleTile>()).ToDictionary(k => k, v => v.GetComponent<ResourcePollutionCleanerSingleTile>());

            // 2. De Parallel Loop (De snelle workers)
            System.Threading.Tasks.Parallel.ForEach(
                Partitioner.Create(0, World.SizeIndex, 16384),
                tiles =>
                {
                    // Each worker handles a range of up to 16384 tile indices and writes only its
                    // own index i in both arrays, so the ranges never overlap.
                    for (var i = tiles.Item1; i < tiles.Item2; i++)
                    {
                        var isWater = World.Height.GetMaxHeight(i) < 12;
                        var passiveCleanAmount = !isWater ? groundCleanupAmount : waterCleanupAmount;
                        var pollutionRate = !isWater ? groundPollutionRate : waterPollutionRate;
                        var maxHeight = World.instance.height.GetMaxHeight(i);
                        
                        // Display and maintenance of distance data / amplification buffer
                        distanceData[i] = 1;
                        // The first settlement whose urban area contains the tile sets the
                        // modifier, and the break skips the rest.
                        foreach (var settlement in SettlementManager.instance.settlements)
                        {
                            if (settlement.IsWithinUrbanArea(i))
                            {
                                distanceData[i] = urbanAreaTrafficPollutionModifier;
                                break;
                            }
                        }

                        // placement and cleaning pollution from actors
                        var localCleanAmount = 0f;
                        var coordinates = World.ResourceNodes.GetResource(i);
                        // Cleaning is added only when the tile holds a resource whose prefab is a
                        // cleaner, that cleaner is preloaded, and ShouldClean accepts the node.
                        if (!ReferenceEquals(coordinates, null) && cleanerPrefabs.TryGetValue(coordinates.prefab, out var cleaner) && cleaner.preloaded && ResourcePollutionCleanerSingleTile.ShouldClean(coordinates))
                        {
                            localCleanAmount += cleaner.cleanAmount;
                        }

                        // This sets the terrain pixel layout that the other methods rely on: red =
                        // height, green = passive plus local cleaning, blue = cleanupRate, alpha =
                        // pollution rate.
                        terrainData[i] = new Color(maxHeight, passiveCleanAmount + localCleanAmount, cleanupRate, pollutionRate);
                    }
                    
                }
            );

            // 3. Terug naar de GPU sturen
            _computeHandler.SetTextureData(TRAFFIC_POLLUTION_INTENSITY, distanceData);
            // Replaces the whole terrain texture, so any per-pixel writes made to it before the
            // scan are overwritten.
            _computeHandler.WritePixels(TERRAIN_TEXTURE, terrainData);

            // 4. OPRUIMEN:Heel belangrijk om geheugenlekken te voorkomen!
            distanceData.Dispose();

            stopwatch.Stop();
            Debug.Log($"Cleaners world scan completed in {stopwatch.Elapsed.TotalSeconds:0.000} seconds.");
        }

        /// <summary>
        /// Collects every tile within the bounding box of the actor's tiles widened by the radius,
        /// keeping only tiles whose ground or water type matches the terrain flags, each paired
        /// with its distance to the actor's average position.
        /// </summary>
        private HashSet<AffectedTile> GetAllAffectedTiles(List<Vector2Int> affectedTiles, int radius, PollutionManager.Terrain terrain)
        {
            _cleanerRangeCache.Clear();

            // First, get the center of the actor
            var mx = int.MaxValue;
            var Mx = int.MinValue;
            var my = int.MaxValue;
            var My = int.MinValue;
            var sumX = 0f;
            var sumY = 0f;

            for (var tile = 0; tile < affectedTiles.Count; tile++)
            {
                var coordinates = affectedTiles[tile];
                var x = coordinates.x;
                var y = coordinates.y;

                if (x < mx) mx = x;
                if (x > Mx) Mx = x;
                if (y < my) my = y;
                if (y > My) My = y;

                sumX += x;
                sumY += y;
            }

            sumX /= affectedTiles.Count;
            sumY /= affectedTiles.Count;
            // The centre is the truncated mean of the tiles. For example, (10,10), (11,10),
            // (10,11) and (11,11) average to (10.5, 10.5), giving (10, 10).
            var center = new Vector2Int((int)sumX, (int)sumY);

            // Select all tiles within the radius, caching them with distance to center
            mx -= radius;
            Mx += radius;
            my -= radius;
            My += radius;
            if (mx < 0) mx = 0;
            if (Mx >= World.Size) Mx = World.Size - 1;
            if (my < 0) my = 0;
            if (My >= World.Size) My = World.Size - 1;

            var water = World.instance.water;
            // Walks the box with one linear index, which relies on tile indices being row-major as
            // in GetPollution.
            var index = Tile.GetIndex(mx, my);
            var w = Mx - mx + 1;
            var h = My - my + 1;
            for (var y = 0; y < h; y++)
            {
                for (var x = 0; x < w; x++)
                {
                    var isWater = water.IsWater(index);
                    // A tile is kept if GROUND is requested and the tile is not water, or if WATER
                    // is requested and it is water.
                    if(((terrain & PollutionManager.Terrain.GROUND) != 0 && !isWater) || ((terrain & PollutionManager.Terrain.WATER) != 0 && isWater)) 
                    {
                        Tile.GetCoordinates(index, out var tileX, out var tileY);
                        var tile = new Vector2Int(tileX, tileY);
                        var distance = (tile - center).magnitude;
                        _cleanerRangeCache.Add(new AffectedTile(tile, distance));
                    }
                    index++;
                }
                // Skips to the first column of the box on the next row. For example, with
                // World.Size 256 and w 5, the index advances 5 along the row and then 251 more.
                index += World.Size - w;
            }

            return _cleanerRangeCache;
        }

        /// <summary>
        /// Reads the current front buffer, which after a dispatch holds the last computed frame,
        /// and packs each channel into a ushort.
        /// </summary>
        public void OnSavegameSerialize()
        {
            var import = _computeHandler.ReadLastFrame();
            var importData = import.GetPixels();
            // ReadLastFrame creates a new texture on every call, so it is destroyed here once its
            // pixels are copied.
            Destroy(import);

            _savegamePollution = new ushort[importData.Length * 4];
            for(int i = 0; i < importData.Length; i++)
            {
                var px = importData[i];
                var importIndex = i * 4;
                // Scales a 0..1 channel to 0..65535 with truncation. For example, 0.5 becomes
                // 32767, and InitializeComputeHandler divides it back to about 0.49999.
                _savegamePollution[importIndex]     = (ushort)(px.r * 65535);
                _savegamePollution[importIndex + 1] = (ushort)(px.g * 65535);
                _savegamePollution[importIndex + 2] = (ushort)(px.b * 65535);
                _savegamePollution[importIndex + 3] = (ushort)(px.a * 65535);
            }
        }

        /// <summary>
        /// A tile and its distance to the cleaner's centre. Equality and hashing use only the
        /// position, so the set holds each tile once.
        /// </summary>
        private struct AffectedTile : System.IEquatable<AffectedTile>
        {
            public readonly Vector2Int position;
            public readonly float distance;

            public AffectedTile(Vector2Int position, float distance)
            {
                this.position = position;
                this.distance = distance;
            }

            public bool Equals(AffectedTile other)
            {
                return position == other.position;
            }

            public override bool Equals(object other)
            {
                return other is AffectedTile affected && Equals(affected);
            }

            public override int GetHashCode()
            {
                // Packs x into the high bits. For example, (3, 5) hashes to 196608 + 5 = 196613.
                return (position.x << 16) + position.y;
            }
        }
    }
}
