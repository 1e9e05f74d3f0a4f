/*
 * Traffic participant exposing its network and vehicle, the tiles it occupies, the tile in front
 * of it, and an event raised when the vehicle starts moving.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface ITrafficAgentMover
	{
		event Action onVehicleMoveStarted;

		ConnectivityNetwork network { get; }

		Vehicle vehicle { get; }

		List<int> GetOccupiedTiles();

		int GetTileInFrontOfMover();
	}
}
