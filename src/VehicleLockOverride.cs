/*
 * Decides when a vehicle's disableLocking flag is switched on. UpdateLockOverride sets it when the
 * vehicle is in the driven part of its path on a tile missing from the reality layer, would enter
 * a one-way tile against its direction, has idled on its last tile beyond the limit, or takes a
 * lane other than the world default on a tile that is neither an intersection nor one-way. The
 * change is only flagged at that point. MainThreadUpdate then removes the vehicle from the heatmap
 * and raises disableLockingChanged. The flag is saved and is announced again after loading.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata;

[SavegameEntityComponent]
public class VehicleLockOverride : VehicleBehaviour, IVehicleMainThreadUpdate
{
	/// <summary>
	/// Keys hold a travel direction in the high four bits and a quadrant mask in the low four, as
	/// built in GetChosenLane; a key not listed gives NONE.
	/// </summary>
	private static Dictionary<byte, DriveLaneSide> _laneMap = new Dictionary<byte, DriveLaneSide>
	{
		{
			60,
			DriveLaneSide.RIGHT_HANDED
		},
		{
			51,
			DriveLaneSide.LEFT_HANDED
		},
		{
			19,
			DriveLaneSide.RIGHT_HANDED
		},
		{
			28,
			DriveLaneSide.LEFT_HANDED
		},
		{
			42,
			DriveLaneSide.RIGHT_HANDED
		},
		{
			37,
			DriveLaneSide.LEFT_HANDED
		},
		{
			5,
			DriveLaneSide.RIGHT_HANDED
		},
		{
			10,
			DriveLaneSide.LEFT_HANDED
		}
	};

	public float movementPenalty = 0.1f;

	/// <summary>
	/// Converted to seconds in Start using the time manager's day length.
	/// </summary>
	public int maxIdleDays = 7;

	[SavegameSerialized]
	public bool disableLocking = false;

	[SavegameSerialized]
	private int _tilePathStart = 0;

	[SavegameSerialized]
	private int _tilePathEnd = 0;

	/// <summary>
	/// Set by SetDisableLocking and cleared by MainThreadUpdate, so the heatmap change and the
	/// event run once per change.
	/// </summary>
	private bool _disableLockingChangedThisFrame = false;

	private TrafficHeatmapManager _heatmap;

	private OneWayTraversabilityModule _oneWayModule;

	private ConnectivityNetworkLayer _reality;

	private float _maxIdleSeconds;

	private bool _trafficDisabled;

	private VehicleLockOverrideVisuals _visuals;

	private DriveLaneSide _defaultLane;

	public event Action<bool> disableLockingChanged;

	private void Start()
	{
		_heatmap = ManagerBehaviour<TrafficHeatmapManager>.instance;
		ConnectivityNetwork network = World.Networks.GetNetwork(vehicle.networkName) as ConnectivityNetwork;
		if (network != null)
		{
			_reality = network.realityLayer;
			_oneWayModule = _reality.GetModule<OneWayTraversabilityModule>();
		}
		_maxIdleSeconds = maxIdleDays * ManagerBehaviour<TimeManager>.instance.secondsPerDay;
		// With traffic off, Initialize, ResetState, UpdateLockOverride and ForceDisableLocking do
		// nothing.
		_trafficDisabled = !ManagerBehaviour<GameParametersManager>.instance.difficulty.traffic;
		_defaultLane = ManagerBehaviour<GameParametersManager>.instance.world.lane;
		_visuals = GetComponent<VehicleLockOverrideVisuals>();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Initialize(List<LockInfo> pathLockInfo, int leavingPathLength, int parkingPathLength)
	{
		if (!_trafficDisabled)
		{
			_tilePathStart = leavingPathLength;
			_tilePathEnd = pathLockInfo.Count - 1 - parkingPathLength;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void ResetState()
	{
		if (!_trafficDisabled)
		{
			SetDisableLocking(value: false);
		}
	}

	public void UpdateLockOverride(int lastTile, int newTile, int currentPathIndex, List<LockInfo> lockInfo)
	{
		if (_trafficDisabled || disableLocking)
		{
			return;
		}
		// Inside the driven range and out of a tunnel, where its tile is gone from the reality
		// layer, the vehicle stops reserving.
		bool stopReserving = currentPathIndex >= _tilePathStart && currentPathIndex <= _tilePathEnd && !vehicle.mover.isInTunnel && !_reality.At(newTile, false);
		bool wrongWay = false;
		bool idleTooLong = false;
		if (!stopReserving)
		{
			int lookAhead = 0;
			// On the last entry there is no next entry to look ahead to.
			if (currentPathIndex < lockInfo.Count - 1)
			{
				LockInfo currentLockInfo = lockInfo[currentPathIndex];
				byte layer = currentLockInfo.layer;
				if (_oneWayModule.IsOneWayTile(newTile, (int)layer) && _oneWayModule.GetOneWayDirection(newTile, (int)layer) == 0)
				{
					// A one-way tile whose direction value is 0 shifts the checks to the next path
					// entry.
					lookAhead = 1;
				}
			}
			int checkIndex = currentPathIndex + lookAhead;
			LockInfo checkLock = lockInfo[checkIndex];
			int tile = checkLock.tile;
			// At the end of the list, the current entry stands in for the next one.
			LockInfo nextLock = ((checkIndex >= lockInfo.Count - 1) ? lockInfo[currentPathIndex] : lockInfo[checkIndex + 1]);
			int nextTile = nextLock.tile;
			if (tile != nextTile && _oneWayModule.IsOneWayTile(nextTile, (int)nextLock.layer))
			{
				byte oneWayDirection = _oneWayModule.GetOneWayDirection(nextTile, (int)nextLock.layer);
				// Sets wrongWay if the one-way mask has the bit for the direction from nextTile to
				// tile; for example, direction 2 tests bit value 4.
				wrongWay = (oneWayDirection & (1 << (int)Tile.GetDirection(nextTile, tile))) != 0;
			}
			if (!wrongWay)
			{
				idleTooLong = _heatmap.GetIdleTime(lastTile) > _maxIdleSeconds;
				if (!idleTooLong)
				{
					// Scans up to lockAheadAmount entries, clipped to the end of the path.
					int scanEnd = Mathf.Min(currentPathIndex + ManagerBehaviour<TrafficManager>.instance.lockAheadAmount, lockInfo.Count);
					for (int i = currentPathIndex; i < scanEnd; i++)
					{
						DriveLaneSide chosenLane = GetChosenLane(lockInfo, i);
						DriveLaneSide requiredLane = GetRequiredLane(lockInfo, i, chosenLane);
						// Intersections and entries with no known lane are skipped.
						if (!_reality.IsIntersection(lockInfo[i].tile) && chosenLane != DriveLaneSide.NONE && requiredLane != chosenLane)
						{
							wrongWay = true;
							break;
						}
					}
				}
			}
		}
		if (stopReserving || wrongWay || idleTooLong)
		{
			SetDisableLocking(value: true);
			// The last tile's idle time starts over once this vehicle stops reserving.
			_heatmap.ResetIdleTime(lastTile);
		}
	}

	private DriveLaneSide GetChosenLane(List<LockInfo> lockInfo, int lockIndex)
	{
		// The first entry has no predecessor to give a direction, and the first and last entries
		// both use the world default lane.
		if (lockIndex == 0 || lockIndex == lockInfo.Count - 1)
		{
			return _defaultLane;
		}
		int tile = lockInfo[lockIndex - 1].tile;
		LockInfo lockEntry = lockInfo[lockIndex];
		byte direction = Tile.GetDirection(tile, lockEntry.tile);
		int directionBits = direction << 4;
		lockEntry = lockInfo[lockIndex];
		// Direction 1 with quadrant mask 2 gives key 18.
		byte key = (byte)(directionBits | lockEntry.quadrants);
		if (!_laneMap.TryGetValue(key, out var value))
		{
			return DriveLaneSide.NONE;
		}
		return value;
	}

	private DriveLaneSide GetRequiredLane(List<LockInfo> lockInfo, int lockIndex, DriveLaneSide chosenLane)
	{
		// Tiles that are not one-way require the world default lane; on one-way tiles any chosen
		// lane passes.
		if (!_oneWayModule.IsOneWayTile(lockInfo[lockIndex].tile, (int)lockInfo[lockIndex].layer))
		{
			return _defaultLane;
		}
		return chosenLane;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void ForceDisableLocking()
	{
		if (!_trafficDisabled)
		{
			SetDisableLocking(value: true);
		}
	}

	public void MainThreadUpdate()
	{
		if (_disableLockingChangedThisFrame)
		{
			_disableLockingChangedThisFrame = false;
			if (disableLocking)
			{
				// Only the switch to disabled changes the heatmap; switching back does not
				// register the vehicle again here.
				_heatmap.DeregisterFromHeatmap(base.vehicle.transform);
			}
			this.disableLockingChanged?.Invoke(disableLocking);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void SetDisableLocking(bool value)
	{
		// Only a real change is flagged, so the event does not repeat for the same value.
		if (disableLocking != value)
		{
			disableLocking = value;
			_disableLockingChangedThisFrame = true;
		}
	}

	public void AfterSavegameLoad()
	{
		// Reannounces the loaded flag so listeners such as the visuals match the saved state.
		this.disableLockingChanged?.Invoke(disableLocking);
	}
}
