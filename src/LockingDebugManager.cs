/*
 * Draws one layer's lock table into a texture, with a 2×2 block of pixels per tile and one pixel
 * per quadrant coloured by the holder id. While enabled, the change handler queues the changed
 * tiles under a lock on the queue. Update drains that queue under the same lock, rewrites each
 * queued tile's pixels from the current lock state, and uploads the texture once per frame, and
 * only when something was queued.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata;

[System.Serializable]
public class LockingDebugManager
{
	struct PixelUpdate
	{
		public int tile;

		public int layer;
	}

	private const int MAX_COLORS = 64;

	/// <summary>
	/// Indexed by holder id modulo 64, so ids 1 and 65 share a colour; it is filled randomly per
	/// instance, so colours differ between runs.
	/// </summary>
	private Color[] _colorTable = new Color[MAX_COLORS];

	private List<PixelUpdate> _updateQueue = new List<PixelUpdate>();

	private int activeLayer;

	private LockingManager _lockingManager;

	private bool _debugDirty;

	public Texture2D debugTexture { get; }

	public bool isEnabled { get; private set; }

	public LockingDebugManager(LockingManager lockingManager, int debugLayer)
	{
		activeLayer = debugLayer;
		_lockingManager = lockingManager;
		// Twice the map size on each axis: tile (x, y) owns pixels 2x..2x+1 by 2y..2y+1.
		debugTexture = new Texture2D(lockingManager.size * 2, lockingManager.size * 2, TextureFormat.RGBA32, false);
		debugTexture.filterMode = FilterMode.Point;
		// Starts fully transparent so free quadrants draw nothing.
		debugTexture.SetPixels(Enumerable.Repeat(new Color(0, 0, 0, 0), debugTexture.width * debugTexture.height).ToArray());
		debugTexture.Apply();
		for (int i = 0; i < MAX_COLORS; i++)
		{
			_colorTable[i] = Random.ColorHSV();
		}
	}

	public void Update()
	{
		lock (_updateQueue)
		{
			// Recorded before the queue is cleared so Apply runs only when at least one pixel was
			// rewritten.
			_debugDirty = _updateQueue.Count > 0;
			foreach (PixelUpdate item in _updateQueue)
			{
				int tile = item.tile;
				int layer = item.layer;
				UpdatePixel(tile, layer);
			}
			_updateQueue.Clear();
		}
		if (_debugDirty)
		{
			debugTexture.Apply();
			_debugDirty = false;
		}
	}

	private void UpdatePixel(int tile, int layer)
	{
		Int2 coordinates = Tile.GetCoordinates(tile) * 2;
		LockingManager.LockState lockState = _lockingManager.GetLockState(tile, layer);
		// Quadrant bits 0..3 map to the block's lower-left, lower-right, upper-left and
		// upper-right pixels.
		debugTexture.SetPixel(coordinates.x, coordinates.y, UpdateQuadrantPixel(0, lockState.x));
		debugTexture.SetPixel(coordinates.x + 1, coordinates.y, UpdateQuadrantPixel(1, lockState.y));
		debugTexture.SetPixel(coordinates.x, coordinates.y + 1, UpdateQuadrantPixel(2, lockState.z));
		debugTexture.SetPixel(coordinates.x + 1, coordinates.y + 1, UpdateQuadrantPixel(3, lockState.w));
	}

	private Color UpdateQuadrantPixel(int index, int value)
	{
		if (value != 0)
		{
			return _colorTable[value % MAX_COLORS];
		}
		return new Color(0f, 0f, 0f, 0f);
	}

	public void SetEnabled(bool enabled)
	{
		// Subscribes only on a false-to-true transition, so repeated SetEnabled(true) calls never
		// add the handler twice.
		if (!isEnabled && enabled)
		{
			_lockingManager.onLockChangeEvent += OnLockStateChanged;
		}
		else if (isEnabled && !enabled)
		{
			_lockingManager.onLockChangeEvent -= OnLockStateChanged;
		}
		isEnabled = enabled;
	}

	private void OnLockStateChanged(int tile, int layer)
	{
		if (activeLayer != layer)
		{
			return;
		}
		lock (_updateQueue)
		{
			_updateQueue.Add(new PixelUpdate
			{
				tile = tile,
				layer = layer
			});
		}
	}
}
