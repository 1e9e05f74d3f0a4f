/*
 * Keeps a reservation table with three layers per tile, in which each of four quadrants holds the
 * id of the vehicle that reserved it and 0 means free. Lock, Unlock and the checks run under one
 * recursive reader-writer lock, so they see and write whole LockState values. When the manager is
 * disabled, the writes do nothing and the vehicle checks return true. Saving packs the non-empty
 * entries into a dictionary keyed by layer and tile. Loading rebuilds the array from the saved
 * size and drops the ids of vehicles that no longer exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace ProjectAutomata;

[SavegameSpecialSerialized]
public class LockingManager
{
	public delegate void LockChange(int tile, int layer);

	[Serializable]
	public struct LockState
	{
		public ushort x;

		public ushort y;

		public ushort z;

		public ushort w;
	}

	/// <summary>
	/// Recursion is needed because Unlock(vehicle, tile) holds the write lock while the per-layer
	/// Unlock enters it again, and code inside BeginExclusiveAccess can still call the locking
	/// methods.
	/// </summary>
	private ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

	[SavegameSerialized]
	private int _size;

	/// <summary>
	/// Flat array with index tile * 3 + layer, sized size * size * 3.
	/// </summary>
	private LockState[] _lockState;

	private bool _enabled;

	public int size => _size;

	public bool enabled
	{
		get
		{
			return _enabled;
		}
		set
		{
			_enabled = value;
		}
	}

	public event LockChange onLockChangeEvent;

	public LockingManager(int size)
	{
		_size = size;
		AllocateLockState();
	}

	/// <summary>
	/// Leaves the array null until OnSavegameDeserialize allocates it from the saved size.
	/// </summary>
	public LockingManager()
	{
	}

	/// <summary>
	/// Writes the vehicle id into every quadrant whose bit is set in the mask and replaces any
	/// other holder without checking; TryLock is the checked form.
	/// </summary>
	public void Lock(Vehicle vehicle, int tile, int layer, byte quadrant)
	{
		if (!_enabled)
		{
			return;
		}
		_readWriteLock.EnterWriteLock();
		int lockStateIndex = GetLockStateIndex(tile, layer);
		LockState[] states = _lockState;
		// LockState is a struct, so this is a copy that must be stored back at the end or the
		// change is lost.
		LockState lockState = states[lockStateIndex];
		if (GetBit(quadrant, 0))
		{
			lockState.x = vehicle.id;
		}
		if (GetBit(quadrant, 1))
		{
			lockState.y = vehicle.id;
		}
		if (GetBit(quadrant, 2))
		{
			lockState.z = vehicle.id;
		}
		if (GetBit(quadrant, 3))
		{
			lockState.w = vehicle.id;
		}
		states[lockStateIndex] = lockState;
		_readWriteLock.ExitWriteLock();
	}

	/// <summary>
	/// Clears only the quadrants held by this vehicle: with vehicle 5 and state (5, 7, 5, 0) the
	/// result is (0, 7, 0, 0).
	/// </summary>
	public void Unlock(Vehicle vehicle, int tile, int layer)
	{
		if (!_enabled)
		{
			return;
		}
		_readWriteLock.EnterWriteLock();
		int lockStateIndex = GetLockStateIndex(tile, layer);
		LockState[] states = _lockState;
		LockState lockState = states[lockStateIndex];
		if (lockState.x == vehicle.id)
		{
			lockState.x = default(ushort);
		}
		if (lockState.y == vehicle.id)
		{
			lockState.y = default(ushort);
		}
		if (lockState.z == vehicle.id)
		{
			lockState.z = default(ushort);
		}
		if (lockState.w == vehicle.id)
		{
			lockState.w = default(ushort);
		}
		states[lockStateIndex] = lockState;
		_readWriteLock.ExitWriteLock();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void Unlock(Vehicle vehicle, int tile)
	{
		if (!_enabled)
		{
			return;
		}
		_readWriteLock.EnterWriteLock();
		// Layers 0..2, matching the three slots per tile.
		for (int i = 0; i < 3; i++)
		{
			Unlock(vehicle, tile, i);
		}
		_readWriteLock.ExitWriteLock();
	}

	/// <summary>
	/// True when every requested quadrant is free or already held by this vehicle; it reserves
	/// nothing, so the answer can change before a later Lock unless the caller holds exclusive
	/// access.
	/// </summary>
	public bool CanLock(Vehicle vehicle, int tile, int layer, byte quadrant)
	{
		if (!_enabled)
		{
			return true;
		}
		_readWriteLock.EnterReadLock();
		LockState lockState = _lockState[GetLockStateIndex(tile, layer)];
		ushort id = vehicle.id;
		if (GetBit(quadrant, 0) && lockState.x != id && lockState.x != 0)
		{
			_readWriteLock.ExitReadLock();
			return false;
		}
		if (GetBit(quadrant, 1) && lockState.y != id && lockState.y != 0)
		{
			_readWriteLock.ExitReadLock();
			return false;
		}
		if (GetBit(quadrant, 2) && lockState.z != id && lockState.z != 0)
		{
			_readWriteLock.ExitReadLock();
			return false;
		}
		if (GetBit(quadrant, 3) && lockState.w != id && lockState.w != 0)
		{
			_readWriteLock.ExitReadLock();
			return false;
		}
		_readWriteLock.ExitReadLock();
		return true;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool TryLock(Vehicle vehicle, int tile, int layer, byte quadrant)
	{
		if (!_enabled)
		{
			return true;
		}
		// Checks and claims under one write lock. On a conflict it returns before the copy is
		// written back, so quadrants set earlier in the same call are not kept, which makes the
		// claim all-or-nothing.
		_readWriteLock.EnterWriteLock();
		int lockStateIndex = GetLockStateIndex(tile, layer);
		LockState[] states = _lockState;
		LockState lockState = states[lockStateIndex];
		ushort id = vehicle.id;
		if (GetBit(quadrant, 0))
		{
			if (lockState.x != 0 && lockState.x != id)
			{
				_readWriteLock.ExitWriteLock();
				return false;
			}
			lockState.x = id;
		}
		if (GetBit(quadrant, 1))
		{
			if (lockState.y != 0 && lockState.y != id)
			{
				_readWriteLock.ExitWriteLock();
				return false;
			}
			lockState.y = id;
		}
		if (GetBit(quadrant, 2))
		{
			if (lockState.z != 0 && lockState.z != id)
			{
				_readWriteLock.ExitWriteLock();
				return false;
			}
			lockState.z = id;
		}
		if (GetBit(quadrant, 3))
		{
			if (lockState.w != 0 && lockState.w != id)
			{
				_readWriteLock.ExitWriteLock();
				return false;
			}
			lockState.w = id;
		}
		states[lockStateIndex] = lockState;
		_readWriteLock.ExitWriteLock();
		return true;
	}

	/// <summary>
	/// Stricter than CanLock: every requested quadrant must already be held by this vehicle, and a
	/// free quadrant counts as a failure.
	/// </summary>
	public bool CanEnter(Vehicle vehicle, int tile, int layer, byte quadrant)
	{
		if (!_enabled)
		{
			return true;
		}
		_readWriteLock.EnterReadLock();
		LockState lockState = _lockState[GetLockStateIndex(tile, layer)];
		if (GetBit(quadrant, 0) && lockState.x != vehicle.id)
		{
			_readWriteLock.ExitReadLock();
			return false;
		}
		if (GetBit(quadrant, 1) && lockState.y != vehicle.id)
		{
			_readWriteLock.ExitReadLock();
			return false;
		}
		if (GetBit(quadrant, 2) && lockState.z != vehicle.id)
		{
			_readWriteLock.ExitReadLock();
			return false;
		}
		if (GetBit(quadrant, 3) && lockState.w != vehicle.id)
		{
			_readWriteLock.ExitReadLock();
			return false;
		}
		_readWriteLock.ExitReadLock();
		return true;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool HasLock(Vehicle vehicle, int tile, int layer)
	{
		if (!_enabled)
		{
			return true;
		}
		_readWriteLock.EnterReadLock();
		LockState lockState = _lockState[GetLockStateIndex(tile, layer)];
		bool result = lockState.x == vehicle.id || lockState.y == vehicle.id || lockState.z == vehicle.id || lockState.w == vehicle.id;
		_readWriteLock.ExitReadLock();
		return result;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool HasLock(int tile, int layer, byte quadrant = 15)
	{
		if (!_enabled)
		{
			return false;
		}
		_readWriteLock.EnterReadLock();
		LockState lockState = _lockState[GetLockStateIndex(tile, layer)];
		if (GetBit(quadrant, 0) && lockState.x != 0)
		{
			_readWriteLock.ExitReadLock();
			return true;
		}
		if (GetBit(quadrant, 1) && lockState.y != 0)
		{
			_readWriteLock.ExitReadLock();
			return true;
		}
		if (GetBit(quadrant, 2) && lockState.z != 0)
		{
			_readWriteLock.ExitReadLock();
			return true;
		}
		if (GetBit(quadrant, 3) && lockState.w != 0)
		{
			_readWriteLock.ExitReadLock();
			return true;
		}
		_readWriteLock.ExitReadLock();
		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool HasLock(LockInfo lockInfo)
	{
		return HasLock(lockInfo.tile, lockInfo.layer, lockInfo.quadrants);
	}

	/// <summary>
	/// Reads without taking the lock and without checking whether locking is enabled.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public LockState GetLockState(int tile, int layer)
	{
		return _lockState[GetLockStateIndex(tile, layer)];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void BeginExclusiveAccess()
	{
		_readWriteLock.EnterWriteLock();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public void EndExclusiveAccess()
	{
		_readWriteLock.ExitWriteLock();
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private int GetLockStateIndex(int tile, int layer)
	{
		// Tile 10, layer 2 gives index 32; a layer outside 0..2 would address a neighbouring
		// tile's slot.
		return tile * 3 + layer;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private bool GetBit(byte value, byte bitIndex)
	{
		// Value 5 (binary 0101) with bitIndex 2 tests 4 and returns true.
		if ((value & (1 << (int)bitIndex)) != 0L)
		{
			return true;
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private void AllocateLockState()
	{
		_lockState = new LockState[_size * _size * 3];
	}

	[SavegameSerialized]
	private Dictionary<uint, LockState> _savegameLockState;

	public void OnSavegameSerialize()
	{
		ManagerBehaviour<VehicleMovementManager>.instance.WaitParallelUpdate();
		// Created even when disabled, so a disabled manager saves an empty map.
		_savegameLockState = new Dictionary<uint, LockState>();
		if (!_enabled)
		{
			return;
		}
		for (int i = 0; i < World.SizeIndex; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				LockState lockState = _lockState[GetLockStateIndex(i, j)];
				if (lockState.x != 0 || lockState.y != 0 || lockState.z != 0 || lockState.w != 0)
				{
					// Layer in the top 8 bits and tile in the low 24: tile 1000, layer 2 gives
					// 0x020003E8. Tile indices must fit in 24 bits.
					uint key = (uint)((j << 24) | i);
					_savegameLockState[key] = lockState;
				}
			}
		}
	}

	public void OnSavegameDeserialize()
	{
		AllocateLockState();
		// Any saved holder id missing from this set becomes 0, freeing the quadrants of vehicles
		// that were removed.
		HashSet<ushort> vehicleIds = new HashSet<ushort>(ManagerBehaviour<VehicleManager>.instance.vehicles.Select((Vehicle v) => v.id));
		foreach (KeyValuePair<uint, LockState> item in _savegameLockState)
		{
			LockState lockState = new LockState
			{
				x = (vehicleIds.Contains(item.Value.x) ? item.Value.x : ((ushort)0)),
				y = (vehicleIds.Contains(item.Value.y) ? item.Value.y : ((ushort)0)),
				z = (vehicleIds.Contains(item.Value.z) ? item.Value.z : ((ushort)0)),
				w = (vehicleIds.Contains(item.Value.w) ? item.Value.w : ((ushort)0))
			};
			uint key = item.Key;
			// Reverses the packing used in OnSavegameSerialize.
			int tile = (int)key & 0xFFFFFF;
			int layer = (int)(key >> 24);
			_lockState[GetLockStateIndex(tile, layer)] = lockState;
		}
		_savegameLockState = null;
	}
}
