/*
 * Base class for house and decoration visuals that can turn to face the road. On a fresh build,
 * OnBuilt reads the tile under the transform and derives a rotation and corner flag. It then asks
 * the subclass for a prefab and an instance, rotates the instance and centres it on the footprint.
 * After a savegame loads, OnWorldBecameReady rebuilds the instance from the saved rotation and
 * corner flag and the subclass's saved choice, without recomputing the rotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public abstract class UrbanBuildingVisualization : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IWorldReadyListener, IVisuals
	{
		public GameObject visualizationInstance { get; private set; }

		private void InitializeVisualization()
		{
			int tile = Tile.GetIndex(base.transform.position);
			this.GetRotation(tile, out this._rotation, out this._corner);
			GameObject visualizationPrefab = this.GetVisualizationPrefab();
			this.InitializeVisualationRuntimeInstance(visualizationPrefab);
		}

		private void RestoreVisualization()
		{
			GameObject savegameVisualizationPrefab = this.GetSavegameVisualizationPrefab();
			this.InitializeVisualationRuntimeInstance(savegameVisualizationPrefab);
		}

		private void InitializeVisualationRuntimeInstance(GameObject visualizationPrefab)
		{
			int width = this.building.topology.width;
			int height = this.building.topology.height;
			// Centres the visual on the footprint in local space; a 3 by 2 building gives (1, 0,
			// 0.5).
			Vector3 localPosition = new Vector3((float)(width - 1) * 0.5f, 0f, (float)(height - 1) * 0.5f);
			this.visualizationInstance = this.GetVisualizationRuntimeInstance(visualizationPrefab);
			this.visualizationInstance.transform.rotation = Tile.GetRotation((Direction)((byte)this._rotation));
			this.visualizationInstance.transform.localPosition = localPosition;
		}

		private void GetRotation(int tile, out int rotation, out bool corner)
		{
			// DO_NOT_ROTATE copies the building's own facing, ANY_ROTATION picks one of four at
			// random, and FACE_ROAD looks at the road around the footprint.
			if (this.visualizationRotation == UrbanBuildingVisualization.RotationType.DO_NOT_ROTATE)
			{
				rotation = Tile.GetDirection(((UnityEngine.Component)this.building).transform.rotation);
				corner = false;
				return;
			}
			if (this.visualizationRotation == UrbanBuildingVisualization.RotationType.ANY_ROTATION)
			{
				rotation = UnityEngine.Random.Range(0, 4);
				corner = false;
				return;
			}
			// Only a footprint of one tile in each direction takes the small path.
			bool isSmall = Mathf.Max(this.building.topology.width, this.building.topology.height) == 1;
			if (isSmall)
			{
				this.GetSmallVisualizationRotation(tile, out rotation, out corner);
				return;
			}
			this.GetLargeVisualizationRotation(tile, out rotation, out corner);
		}

		private void GetSmallVisualizationRotation(int tile, out int rotation, out bool corner)
		{
            int neighbour0 = tile + Tile.dir4[0];
            int neighbour1 = tile + Tile.dir4[1];
            int neighbour2 = tile + Tile.dir4[2];
            int neighbour3 = tile + Tile.dir4[3];
			ConnectivityNetwork road = ConnectivityNetworks.Road;
            // Each flag is true when the neighbours in two consecutive dir4 directions are both
            // road, which marks a corner. The first true flag in order sets the rotation.
            bool north = road.At(neighbour0) && road.At(neighbour1);
            bool east = road.At(neighbour1) && road.At(neighbour2);
            bool south = road.At(neighbour2) && road.At(neighbour3);
            bool west = road.At(neighbour3) && road.At(neighbour0);
			if (north)
			{
				rotation = 0;
			}
			else if (east)
			{
				rotation = 1;
			}
			else if (south)
			{
				rotation = 2;
			}
			else if (west)
			{
				rotation = 3;
			}
			else
			{
				// 255 marks that no single road neighbour has been found yet; a tile with no road
				// neighbour at all throws.
				rotation = byte.MaxValue;
				for (int i = 0; i < 4; i++)
				{
					int neighbour = tile + Tile.dir4[i];
					if (road.At(neighbour))
					{
						rotation = (byte)Tile.directions[i];
						break;
					}
				}
				if (rotation == 255)
				{
					throw new InvalidOperationException();
				}
			}
			corner = (north || east || south || west);
		}

		private void GetLargeVisualizationRotation(int tile, out int rotation, out bool corner)
		{
			// Large buildings never report a corner.
			corner = false;
			ConnectivityNetwork road = ConnectivityNetworks.Road;
        	Direction direction = (Direction)Tile.GetDirection(base.transform.rotation);
            // Side lengths swap depending on facing, so firstSideLength and secondSideLength match
            // the ring segments in path order.
            int firstSideLength = ((byte)direction == 0 || direction == Direction.North) ? building.topology.width : building.topology.height;
            int secondSideLength = ((byte)direction == 0 || direction == Direction.North) ? building.topology.height : building.topology.width;
            int width = building.topology.width;
            List<int> ringPath = ListPool<int>.Get();
            this.building.topology.GetPathAroundBuilding(tile, direction, ringPath, PathHelper.MakePathOptions.DO_NOT_INCLUDE_CORNERS);
            int sideStart = 0;
			// A random starting side spreads the choice among equally valid sides. sideStart becomes
			// that side's start offset in the ring path.
			int side = UnityEngine.Random.Range(0, 4);
			if (side >= 1)
			{
				sideStart += firstSideLength;
			}
			if (side >= 2)
			{
				sideStart += secondSideLength;
			}
			if (side >= 3)
			{
				sideStart += firstSideLength;
			}
			for (int i = 0; i < 4; i++)
			{
				// Sides alternate between the two lengths. Only a side whose length equals the
				// topology width qualifies, so a 2 by 3 building can face only its 2-tile sides.
				int sideLength = (side == 0 || side == 2) ? firstSideLength : secondSideLength;
				if (width == sideLength)
				{
					int roadTilesLeft = sideLength;
					for (int j = 0; j < sideLength; j++)
					{
						int sideTile = ringPath[sideStart + j];
						if (!road.At(sideTile))
						{
							break;
						}
						// A side is chosen once every one of its tiles carries road; a single gap
						// moves the search to the next side.
						if (--roadTilesLeft == 0)
						{
							rotation = side;
							ListPool<int>.Return(ringPath);
							return;
						}
					}
				}
				// The offset wraps modulo the ring length, so a walk that starts on a late side
				// continues from the first.
				sideStart = (sideStart + sideLength) % ringPath.Count;
				side = (side + 1) % 4;
			}
			// Throws when no side of matching length is fully lined with road.
			ListPool<int>.Return(ringPath);
			throw new InvalidOperationException();
		}

		public virtual void OnBuilt(Building building)
		{
			this.InitializeVisualization();
		}

		public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// Fresh builds are set up in OnBuilt, so only loaded worlds are restored here.
			if (!isLoadedFromSavegame)
			{
				return;
			}
			this.RestoreVisualization();
		}

		protected abstract GameObject GetVisualizationPrefab();

		protected abstract GameObject GetSavegameVisualizationPrefab();

		protected abstract GameObject GetVisualizationRuntimeInstance(GameObject visualizationPrefab);

		protected UrbanBuildingVisualization()
		{
		}

		public UrbanBuildingVisualization.RotationType visualizationRotation;

		/// <summary>
		/// Saved so that a loaded game reuses the rotation and corner flag instead of recomputing
		/// them.
		/// </summary>
		[SavegameSerialized]
		protected int _rotation;

		[SavegameSerialized]
		protected bool _corner;

		public enum RotationType
		{
			FACE_ROAD,
			ANY_ROTATION,
			DO_NOT_ROTATE
		}
	}
}
