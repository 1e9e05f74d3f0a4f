/*
 * Runs a heat-map demo in which moving child transforms heat the tiles they pass over, and every
 * tile then cools a little each frame. Start builds a point-filtered SIZE×SIZE texture on the
 * material, the persistent tile and direction arrays, one child transform per hot tile, and three
 * Burst jobs. Each Update first completes the previous frame's jobs, then copies the tiles into
 * the texture. It then adjusts the child count and schedules the move → heat → cool chain again.
 * OnDestroy completes the last chain before freeing the native arrays.
 */
using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine.Jobs;

namespace ProjectAutomata
{
    public class HeatMapExperiment : MonoBehaviour
    {
        /// <summary>
        /// SIZE is both the texture's side and the tile grid's side, so tiles holds 1024 × 1024 =
        /// 1,048,576 entries, indexed as y * SIZE + x.
        /// </summary>
        public const int SIZE = 1024;
        NativeArray<Color32> tiles;
        NativeArray<Vector3> directions;
        public Texture2D texture;
        TransformAccessArray transformArray;
        Color32[] colors = new Color32[SIZE * SIZE];
        public int hotTiles;
        /// <summary>
        /// Holds (512, 512, 0), which HeatUpJob adds after scaling so that local position zero
        /// lands near the middle of the grid.
        /// </summary>
        Vector3 offset = new Vector3(SIZE / 2, SIZE / 2, 0);
        /// <summary>
        /// Gives the half-extents of the local area the movers bounce within: x in ±6.25 and y in
        /// ±5.
        /// </summary>
        Vector3 screenSize = new Vector3(6.25f, 5, 0);
        public Material material;
        public float moveSpeed = 1;
        public int cooldownSpeed = 5;
        CoolDownJob coolDownJob;
        HeatUpJob heatUpJob;
        MoveTransformJob moveJob;
        /// <summary>
        /// Records the starting count, which also sizes directions, so the count adjustment in
        /// Update only runs while hotTiles is below it.
        /// </summary>
        float maxHotTiles;
        JobHandle handle;
        void Start()
        {
            texture = new Texture2D(SIZE, SIZE, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
            material.mainTexture = texture;

            tiles = new NativeArray<Color32>(SIZE * SIZE, Allocator.Persistent);
            this.maxHotTiles = hotTiles;
            directions = new NativeArray<Vector3>(hotTiles, Allocator.Persistent);

            transformArray = new TransformAccessArray(hotTiles);
            for (int i = 0; i < hotTiles; i++)
                transformArray.Add(AddChild(i));

            coolDownJob = new CoolDownJob() { mapdata = tiles };

            heatUpJob = new HeatUpJob() { screenSize = screenSize, size = SIZE, halfSize = offset, mapdata = tiles };

            // Dividing by SIZE makes steps tiny: with moveSpeed 1, a mover with a unit-length
            // direction moves about 0.00098 local units per frame.
            moveJob = new MoveTransformJob()
            {
                direction = directions,
                screenSize = screenSize,
                screenRect = new Rect(Vector2.zero, screenSize),
                speed = moveSpeed / SIZE
            };
        }

        Transform AddChild(int index)
        {
            var member = new GameObject();
            member.transform.SetParent(transform);
            // insideUnitCircle gives z = 0 and a length of up to 1, so each mover gets its own
            // speed as well as its own heading.
            directions[index] = Random.insideUnitCircle;
            return member.transform;
        }

        void Update()
        {
            // The running jobs read transformArray and write tiles, so they must finish before
            // either is read or changed here.
            handle.Complete();

            // Adding only while below directions.Length keeps the clone's index inside directions,
            // whose entry was filled in Start.
            if (Input.GetKeyDown(KeyCode.Space) && transformArray.length < directions.Length)
                transformArray.Add(Instantiate(transformArray[Random.Range(0, transformArray.length)].gameObject, transform).transform);

            // This is always true after the Complete call above, so the texture shows the previous
            // frame's results.
            if (handle.IsCompleted)
                WriteToTexture();

            // Account for hot tile count changes.
            #region
            if (hotTiles != transformArray.length && hotTiles < maxHotTiles)
            {
                // Adds or removes at the end until the counts match. While hotTiles is below the
                // starting count, this also trims spacebar clones back to hotTiles.
                while (transformArray.length != hotTiles)
                {
                    if (transformArray.length < hotTiles)
                        transformArray.Add(AddChild(transformArray.length));
                    else
                        transformArray.RemoveAtSwapBack(transformArray.length - 1);
                }
            }
            #endregion

            // Schedule new jobs.
            #region 
            moveJob.speed = moveSpeed / SIZE;
            coolDownJob.cooldownSpeed = cooldownSpeed;
            // The dependencies run move, then heat at the new positions, then cool over every
            // tile. Because cooling follows heating in the same chain, a tile that was just hit
            // reads 255 − cooldownSpeed. With 5 that is 250, which then fades to 0 over 50 more
            // frames.
            handle = coolDownJob.Schedule(tiles.Length, 64, heatUpJob.Schedule(transformArray, moveJob.Schedule(transformArray)));
            // Flushes the batch so worker threads start now instead of waiting; the results are
            // read at the start of the next Update.
            JobHandle.ScheduleBatchedJobs();
            #endregion
        }

        void WriteToTexture()
        {
            // Color32 is four bytes in RGBA order, matching RGBA32, so the array loads directly as
            // the texture's pixels, 4 MiB at SIZE 1024.
            texture.LoadRawTextureData(tiles);
            texture.Apply();
        }

        void OnDestroy()
        {
            // The jobs may still be using these arrays, so they must finish before anything is
            // disposed.
            handle.Complete();
            tiles.Dispose();
            directions.Dispose();
            transformArray.Dispose();
        }

        [BurstCompile]
        struct CoolDownJob : IJobParallelFor
        {
            public NativeArray<Color32> mapdata;
            public int cooldownSpeed;
            public void Execute(int index)
            {
                // The subtraction is done on an int and clamped at 0 before the byte cast, so it
                // cannot wrap around; g, b and a are zeroed on every pass.
                mapdata[index] = new Color32((byte)Mathf.Max(0, mapdata[index].r - cooldownSpeed), 0, 0, 0);
            }
        }

        [BurstCompile]
        struct MoveTransformJob : IJobParallelForTransform
        {
            public Vector3 screenSize;
            public Rect screenRect;
            public float speed;
            public NativeArray<Vector3> direction;
            public void Execute(int index, TransformAccess transform)
            {
                var currentDir = direction[index];
                transform.localPosition += currentDir * speed;
                // The position is not clamped; only the components that are out of range have
                // their direction sign flipped, which sends the mover back inside.
                if (Mathf.Abs(transform.localPosition.x) > screenSize.x || Mathf.Abs(transform.localPosition.y) > screenSize.y)
                {
                    if (transform.localPosition.x > screenSize.x || transform.localPosition.x < -screenSize.x)
                        currentDir.x *= -1;
                    if (transform.localPosition.y > screenSize.y || transform.localPosition.y < -screenSize.y)
                        currentDir.y *= -1;
                    direction[index] = currentDir;
                }
            }
        }

        [BurstCompile]
        struct HeatUpJob : IJobParallelForTransform
        {
            /// <summary>
            /// Writes go to a tile computed from the position rather than the job index, so the
            /// safety restriction is lifted. Two movers on the same tile both write the same value.
            /// </summary>
            [NativeDisableParallelForRestriction]
            public NativeArray<Color32> mapdata;

            public int size;
            public Vector3 halfSize;
            public Vector3 screenSize;

            public void Execute(int index, TransformAccess transform)
            {
                var lp = transform.localPosition;
                // The negation mirrors the axis. For example, x = 0 gives tile 512, x = 6.25 gives
                // 0, and x = −6.25 gives 1024, which the bounds check rejects.
                lp.x = -(lp.x / screenSize.x) * 0.5f * size + halfSize.x; // convertung from object space to tile space.
                lp.y = -(lp.y / screenSize.y) * 0.5f * size + halfSize.y - 1; // focusing on the center of the head of vector.

                if (lp.x < size && lp.x >= 0 && lp.y < size && lp.y >= 0) // in bounds
                {
                    // Example: a local position of (0, 0) gives tile x 512 and y 511, so the index
                    // is 511 × 1024 + 512 = 523,776.
                    int tileIndex = ((int)(lp.y) * size + (int)(lp.x));
                    mapdata[tileIndex] = new Color32(255, 0, 0, 0);
                }
            }
        }
    }
}
