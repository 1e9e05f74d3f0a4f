/*
 * Builds and maintains the rendered terrain. For each region it instantiates a terrain mesh, a
 * water mesh and, on the map border, drape meshes, keeping the created objects per region index so
 * Regenerate can destroy and rebuild them. Tile updates with the VISUALS flag queue their region
 * and its four neighbours, and Update rebuilds each queued region once per frame. Cutouts are kept
 * in one list that every terrain build reads, and changing them schedules a rebuild on the next
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug=UnityEngine.Debug;
using System.Diagnostics;

namespace ProjectAutomata{
public class WorldVisuals : WorldComponent
{
	[Header("Debugging")]
    public bool debugFlattening = false;

	// a hashset containing every region index that has been modified since the last frame
	HashSet<int> modifiedRegions = new HashSet<int>();

	[Header("Chunk material")]
	public Material regionMaterial;
	public Material waterMaterial;

	// NonSerialized so flatTiles doesn't change to 'null' when recompiling c# code
	[NonSerialized] public Texture2D flatTiles;
	[Header("Generation")]
	public MeshGenerationCore generationCore;

	static public Color flatTileColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	static public Color wavyTileColor = new Color(0.0f, 0.0f, 0.0f, 1.0f);

	[Header("Prefabs")]
	public GameObject regionMeshPrefab = null;
	public GameObject waterMeshPrefab = null;
	public GameObject drapePrefab = null;
	public GameObject waterDrapePrefab = null;

	public ITerrainMeshGenerationCore meshGenerator;

	[Header("Water")]
	public float waterDisplacement = -0.15f;

	/// <summary>
	/// Maps a region index to the terrain and water mesh objects of that region; drapes holds the
	/// border drape objects the same way.
	/// </summary>
	Dictionary<int,List<GameObject>> buckets = new Dictionary<int, List<GameObject>>();
	Dictionary<int,List<GameObject>> drapes = new Dictionary<int, List<GameObject>>();

	[Header("Debug")]
	List<int> cutouts = new List<int>();
	/// <summary>
	/// Holds the regions waiting for the delayed rebuild; the same list object is passed to the
	/// coroutine and cleared after it finishes.
	/// </summary>
	List<int> pendingBuckets = new List<int>();

	//Use this for initialization
	public void Awake(){
		meshGenerator = new CPUTerrainMeshGenerationCore();
	}

	public IEnumerator<WorldLoadState> GenerateMeshes(Biome[] map){
		Stopwatch sw = Stopwatch.StartNew();
		int regionCount = World.RegionCount * World.RegionCount;
		int regionCounter = 0;
		for(int ry = 0; ry < World.RegionCount; ++ry){
			// Progress is reported before each row is built, so it equals rows done over total
			// rows: with 8 region rows it steps 0, 0.125, up to 0.875.
			yield return new WorldLoadState(String.Format(LocalizedTextTable.instance.creatingTheMap, ry),
											regionCounter/(float)regionCount);
			for(int rx = 0; rx < World.RegionCount; ++rx){
				Regenerate(rx, ry);
				regionCounter += 1;
			}
		}

		sw.Stop();
		Debug.Log("Generated terrain in " + sw.Elapsed.TotalMilliseconds + " ms");
	}

	public void AddCutouts(List<int> cutouts){
		this.cutouts.AddRange(cutouts);
		RecreateBucketAt(cutouts);
	}

	/// <summary>
	/// List.Remove drops only the first match, so a tile added by two overlapping cutout objects
	/// stays cut until both have removed it.
	/// </summary>
	public void RemoveCutouts(List<int> cutouts){
		for(int i=0;i<cutouts.Count;++i){
			this.cutouts.Remove(cutouts[i]);
		}
		RecreateBucketAt(cutouts);
	}

	public void Regenerate(int rx, int ry)
	{
		int index = Tile.GetRegionIndex(rx, ry);

		if(buckets.ContainsKey(index)){
			List<GameObject> bucketList = buckets[index];
			for(int i=0;i<bucketList.Count;i++){
				GameObject go = bucketList[i];
				Destroy(go);
			}
			bucketList.Clear();
		}

		if(drapes.ContainsKey(index)){
			List<GameObject> drapeList = drapes[index];
			for(int i=0;i<drapeList.Count;i++){
				GameObject go = drapeList[i];
				Destroy(go);
			}
			drapeList.Clear();
		}

		CreateBucket(rx, ry, regionMeshPrefab);
		// The water mesh is built from the same region data, clamped at the water level and with
		// tangents.
		CreateBucket(rx, ry, waterMeshPrefab, "Water", World.Water.waterLevel, true);

		// Drapes are made only for regions on the outer edge of the map.
		if(rx == 0 || rx == World.RegionCount - 1 || ry == 0 || ry == World.RegionCount - 1){
			CreateDrape(rx, ry, drapePrefab);
			// A small assumption has been made here: The height of water is at 0~12.
			CreateDrape(rx, ry, waterDrapePrefab, World.Height.levelHeight*12f + 
													waterDisplacement + 0.06f);
		}
	}

	[System.Obsolete("Use Regenerate(rx, ry)")]
	void RecreateBucketAt(List<int> affected){
		List<int> affectedBuckets = pendingBuckets;
		for(int i=0;i<affected.Count;++i){
			// Converts a tile index to a region index using 32-tile regions. For example, with
			// World.Size 256 and RegionCount 8, tile 1000 is x 232, y 3, giving region 7 + 0*8 =
			// 7.
			int index = affected[i] % World.Size / 32 + affected[i] / World.Size / 32 * World.RegionCount;
			if(affectedBuckets.Contains(index) == false){
				affectedBuckets.Add(index);
			}
		}

		// Stopping the pending coroutine first means several cutout changes in one frame
		// trigger a single rebuild of all their regions rather than stacking up.
		StopCoroutine("RecreateBucketAtLater");
		StartCoroutine("RecreateBucketAtLater", affectedBuckets);
	}

	[System.Obsolete("Use Regenerate(rx, ry)")]
	IEnumerator RecreateBucketAtLater(List<int> affectedBuckets){
		// Waits one frame so that every cutout change made in the current frame is collected
		// first.
		yield return null;
		for(int i=0;i<affectedBuckets.Count;++i){
			int x = affectedBuckets[i] % World.RegionCount;
			int y = (int)(affectedBuckets[i] / World.RegionCount);
			// The whole region is regenerated, so its old objects are destroyed before the
			// new meshes are added.
			Regenerate(x, y);
		}
		affectedBuckets.Clear();
	}

	void CreateDrape(int rx, int ry, GameObject prefab, float heightClamp = float.NaN, System.Func<int, int, bool> tileValidator = null){
		Mesh mesh = null;
		mesh = meshGenerator.CreateDrape(rx, ry, heightClamp, tileValidator);
		string name = "Drape " + rx + " " + (ry);
		GameObject go = GameObject.Instantiate(prefab);
		Transform transform = go.transform;
		transform.name = name;
		transform.position = Vector3.zero;
		transform.gameObject.hideFlags = HideFlags.DontSave;
		transform.parent = World.instance.transform;
		transform.gameObject.GetComponent<MeshFilter>().sharedMesh = mesh;

		// get the drape list in the dictionary, if its not there an empty slist is assigned to it instead
		var drapeList = drapes.GetSafe(Tile.GetRegionIndex(rx, ry), null);
		drapeList.Add(transform.gameObject);
	}

	void CreateBucket(int rx, int ry, GameObject prefab, string prefix = "Bucket", float heightClamp = float.NaN, bool calculateTangents = false){
		string name = prefix + " " + rx + " " + ry;
		Mesh mesh = null;

		// Every bucket build receives the full cutouts list, not only the tiles inside this
		// region.
		Mesh generated = meshGenerator.Create(
							World.Height.GetRegionHeights(rx, ry),
							World.Biomes.GetRegionBiomes(rx, ry),
							cutouts, heightClamp, calculateTangents);
		generated.name = name;
		generated.RecalculateBounds();
		mesh = generated;

		{
			string name2 = prefix + " " + rx + " " + ry;
			GameObject go = GameObject.Instantiate(prefab);
			Transform transform = go.transform;
			transform.name = name2;
			// The region origin is 32 tiles per region, shifted back by half a tile; for example,
			// rx 2, ry 1 gives (63.5, 0, 31.5).
			transform.position = new Vector3(rx*32-0.5f, 0, ry*32-0.5f);
			transform.gameObject.hideFlags = HideFlags.DontSave;
			transform.parent = World.instance.transform;
			transform.gameObject.GetComponent<MeshFilter>().sharedMesh = mesh;

			// get the bucket list in the dictionary, if its not there an empty slist is assigned to it instead
			var bucketList = buckets.GetSafe(Tile.GetRegionIndex(rx, ry), null);
			// add the bucket to the list for later use
			bucketList.Add(transform.gameObject);

			MeshCollider meshCol = transform.GetComponent<MeshCollider>();

			if(meshCol != null)
				meshCol.sharedMesh = mesh;
		}
	}

	public override void OnPrepareWorld()
	{
		base.OnPrepareWorld();

		flatTiles = new Texture2D(World.Size, World.Size, TextureFormat.Alpha8, false);
		flatTiles.anisoLevel = 0;
		flatTiles.wrapMode = TextureWrapMode.Clamp;
		flatTiles.filterMode = FilterMode.Point;
	}

	public void SetRegionRenderVisibility(int rx, int ry, bool visibility){
		List<GameObject> bucket = buckets.GetSafe(Tile.GetRegionIndex(rx, ry), null);
		// Only the terrain and water buckets are toggled; drapes keep their state.
		for (int i = 0; i < bucket.Count; i++)
		{
			bucket[i].SetActive(visibility);
		}
	}

	public void SetAllRegionRenderVisibility(bool visibility){
		for (int x = 0; x < World.RegionCount; x++)
			for (int y = 0; y < World.RegionCount; y++)
				SetRegionRenderVisibility(x,y,visibility);
	}

    public void Update() {
		regionMaterial.SetTexture("_FlattenTex", flatTiles);
		// xy holds the world size in tiles and zw the region size, for example 256 and 32 with 8
		// regions per side.
		Shader.SetGlobalVector("_PAWorldSize", new Vector4(World.Size, World.Size,
															World.Size/World.RegionCount,
															World.Size/World.RegionCount));
		// OnTileUpdate queues regions in a set, so many tile changes in one frame still rebuild
		// each region only once.
		foreach(int r in modifiedRegions){
			int rx, ry;
			Tile.GetRegionCoordinates(r, out rx, out ry);
			Regenerate(rx, ry);
		}
		modifiedRegions.Clear();
    }

    public override void OnTileUpdate(int tile, WorldUpdateMask updateMask) {
		if((updateMask & WorldUpdateMask.VISUALS) == WorldUpdateMask.NONE)
			return;

		int x, y;
		Tile.GetCoordinates(tile, out x, out y);

		int regionX, regionY;
		Tile.GetRegionForTile(x, y, out regionX, out regionY);

		int regionIndex = Tile.GetRegionIndex(regionX, regionY);
		if(!modifiedRegions.Contains(regionIndex))
			modifiedRegions.Add(regionIndex);

		// The four edge-adjacent regions are queued too, wherever the tile lies inside its region;
		// neighbours outside the map are skipped.
		for (int i = 0; i < 4; i++)
		{
			int dirX = regionX + Tile.dir4I[i].x;
			int dirY = regionY + Tile.dir4I[i].y;
			if(dirX < 0 || dirY < 0 || dirX >= World.RegionCount || dirY >= World.RegionCount)
				continue;
			regionIndex = Tile.GetRegionIndex(dirX, dirY);
			if(!modifiedRegions.Contains(regionIndex))
				modifiedRegions.Add(regionIndex);
		}
	}

	public bool IsFlat(int x, int y){
		return flatTiles.GetPixel(x, y).a == 0;
	}

	public bool IsFlat(int index){
		int x, y;
		Tile.GetCoordinates(index, out x, out y);

		return IsFlat(x, y);
	}

	public void SetFlat(IEnumerable<int> tiles, bool flat) {
		int x, y;

		Color color = flat ? flatTileColor : wavyTileColor;
		foreach (int t in tiles)
		{
			Tile.GetCoordinates(t, out x, out y);
			flatTiles.SetPixel(x, y, color);
		}
		// A single Apply after the loop uploads all changed pixels together instead of once per
		// tile.
		flatTiles.Apply();
	}

	public IEnumerator SetFlatAfterFrames(IEnumerable<int> tiles, bool flat = true, int frames = 1) {
		// Each iteration waits for the end of one frame, so with the default the texture changes
		// after the current frame renders.
		for(int i=0;i<frames;i++)
			yield return new WaitForEndOfFrame();
		
		SetFlat(tiles, flat);
	}

	public void SetFlat(int x, int y, bool flat) {
		// flatTiles exists only after OnPrepareWorld, so earlier calls do nothing.
		if (flatTiles == null)
			return;

		Color color = flat ? flatTileColor : wavyTileColor;
		
		flatTiles.SetPixel(x, y, color);
		flatTiles.Apply();
	}

	public void SetFlat(int index, bool flat) {
		if (flatTiles == null)
			return;

		int x, y;
		Tile.GetCoordinates(index, out x, out y);

		SetFlat(x, y, flat);
	}
}
}
