/*
 * Stores two flags per tile, water and partially water, derived from tile heights on WATER
 * updates, and groups water tiles into connected bodies on the thread pool. The job fills a second
 * collection, and Update swaps it in as waterBodies once the job signals, clearing the old one for
 * reuse.
 */
using System;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata{
public class WorldWater : WorldComponent {
	[Header("Debugging")]
	public bool debugWater = false;
	public bool debugPartialWater = false;
	public bool debugWaterBodies = false;

	[NonSerialized] NBitDataMap water;

	WaterBodyCollection _waterBodies = new WaterBodyCollection();
	WaterBodyCollection _waterBodiesInGeneration = new WaterBodyCollection();

	// the following variables handle asynchronously updating the water bodies based on areas that need it
	// in order to not clog up the main thread with floodfill
	bool waterBodiesDirty = false;
	/// <summary>
	/// Non-null while a labeling job runs; Update polls it and sets it back to null after the swap.
	/// </summary>
	AutoResetEvent waterBodyUpdateDone = null;

	public Plane waterPlane;

	/// <summary>
	/// Gives the surface height of level 12; for example, levelHeight 0.5 and waterDisplacement
	/// -0.15 give 5.85.
	/// </summary>
	public float waterLevel => world.height.levelHeight * 12f + world.visuals.waterDisplacement;
	public const byte WaterLevel = 12;

	public WaterBodyCollection waterBodies { get { return _waterBodies; } }

	public bool IsWater(int index) {
		return water.Get(index, 0);
	}

	public bool IsPartiallyWater(int index) {
		return water.Get(index, 1);
	}

	public void SetWater(int index, bool state) {
		water.Set (index, 0, state);
	}

	public void SetPartiallyWater(int index, bool state) {
		water.Set (index, 1, state);
	}

	public void Update() {
		// Only one job runs at a time. Changes made meanwhile set the flag again and start another
		// job once this one has been swapped in.
		if (waterBodiesDirty && waterBodyUpdateDone == null) {
			waterBodyUpdateDone = new AutoResetEvent(false);
			ThreadPool.QueueUserWorkItem(RecalculateWaterBodies, null);
			waterBodiesDirty = false;
		}

		if(waterBodyUpdateDone != null && waterBodyUpdateDone.WaitOne(0)) {
			var tmp = _waterBodies;
			_waterBodies = _waterBodiesInGeneration;
			_waterBodiesInGeneration = tmp;
			tmp.Clear();
			waterBodyUpdateDone = null;
		}
	}

	void RecalculateWaterBodies(object state) {
		try {
			BlobLabeler<BlobType> labeler = new BlobLabeler<BlobType>();
			labeler.DoLabel(tile => (BlobType) (World.Water.IsWater(tile) ? 1 : 0), (label1, label2) => label1 == label2);

			foreach (TileBlob<BlobType> blob in labeler.GetBlobs(BlobType.Water))
			{
				_waterBodiesInGeneration.AddWaterBody(blob.tiles);
			}
		} catch(Exception e) {
			Debug.LogException(e);
		} finally {
			// Signals even after an exception, so Update still swaps and later jobs can start.
			waterBodyUpdateDone.Set();
		}
	}

	public void SetWaterData(uint[] data) {
		water.data = data;
	}

	public uint[] GetWaterData() {
		return water.data;
	}

	public int GetWaterDepth(int index) {
		// Negative for tiles above the water level; for example, a minimum height of 14 gives -2.
		return WaterLevel - world.height.GetMinHeight(index);
	}

    public override void OnPrepareWorld()  {
		base.OnPrepareWorld();
		water = new NBitDataMap(2);
		water.Init();
		waterPlane = new Plane(Vector3.up, Vector3.zero + Vector3.up * World.Water.waterLevel);
    }

	public override void OnTileUpdate(int tile, WorldUpdateMask updateMask) {
		if((updateMask & WorldUpdateMask.WATER) == WorldUpdateMask.NONE)
			return;

		DoTileUpdate(tile, updateMask);
	}

	void DoTileUpdate(int tile, WorldUpdateMask updateMask) {
		byte minLevel = World.Height.GetMinHeight(tile);
		byte maxLevel = World.Height.GetMaxHeight(tile);

		// A tile is water when its lowest height is 11 or less, and partially water when its
		// heights span exactly from 11 to 12.
		World.Water.SetWater(tile, World.Height.GetMinHeight(tile) <= 11);
		World.Water.SetPartiallyWater(tile, minLevel == 11 && maxLevel == WaterLevel);
		waterBodiesDirty = true;
	}

	void OnDestroy() {
		// Blocks until a running job has signaled before the component is destroyed.
		if(waterBodyUpdateDone != null)
			waterBodyUpdateDone.WaitOne();
	}
}
}
