/*
 * On the building's first creation, measures the free block around its tile and, unless that block
 * is already fenced in, lays a road loop around it. Square rings of growing radius are scanned,
 * recording for each side (0 low y, 1 high x, 2 high y, 3 low x) how far the block reaches before
 * a road, an invalid tile or a blocked tile. The extents are then clamped and trimmed, and
 * MakePath turns the rectangle into a closed loop for PlacePath. The saved roadInitialized flag
 * makes this run once per building.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class CityBlockPlacement : BuildingBehaviour
	{
		[SavegameSerialized]
		protected bool roadInitialized;

		[GameDataObjectProperty(typeof(BuildingTag))]
		[Tooltip("Specify which tag should the building have to create blocks of.")]
		public BuildingTag buildingTag;

		[Tooltip("The road tier that should be used for the road around the city block.")]
		public int roadTier;

		[Header("Configuration")]
		[Tooltip("Maximum size of a city block. MOVE THIS TO SOMEWHERE ELSE.")]
		public int MaxSizeOfCityBlock = 3;

		private void OnBuildingCreated()
		{
			if (this.roadInitialized)
			{
				return;
			}
			this.roadInitialized = true;
			int index = Tile.GetIndex(this.building.transform.position);
			Int2 coordinates = Tile.GetCoordinates(index);
			int searchRadius = this.MaxSizeOfCityBlock;
			int maxSizeOfCityBlock = this.MaxSizeOfCityBlock;
			int[] extents = new int[4]
			{
				-1,
				-1,
				-1,
				-1
			};
			bool enclosed = true;
			// searchRadius grows as sides are found: with MaxSizeOfCityBlock 3 the scan starts
			// with radii 1 and 2, and a side closed at radius 1 adds 3 − 1 + 1 = 3, allowing rings
			// up to radius 5.
			for (int i = 1; i < searchRadius; i++)
			{
				int[] ring = this.FillTilesOnOffset(index, i);
				for (int j = 0; j < ring.Length; j++)
				{
					// A corner belongs to two sides at once, so it is skipped.
					if (this.IsCornerTile(j, i))
					{
						continue;
					}
					int tile = ring[j];
					Int2 tileCoordinates = Tile.GetCoordinates(tile);
					// Only tiles within the bounds already found for the other sides are tested; a
					// side still at -1 sets no bound.
					if ((extents[2] <= -1 || tileCoordinates.y < coordinates.y + extents[2]) && (extents[0] <= -1 || tileCoordinates.y > coordinates.y - extents[0]) && (extents[1] <= -1 || tileCoordinates.x < coordinates.x + extents[1]) && (extents[3] <= -1 || tileCoordinates.x > coordinates.x - extents[3]))
					{
						// Invalid or blocked tiles end a side one ring short and mark the block
						// open; a road ends it on this ring; a building carrying buildingTag lets
						// the side keep growing.
						int extent = -1;
						if (!Tile.IsValid(tile))
						{
							extent = i - 1;
							enclosed = false;
						}
						else
						{
							Building building = ManagerBehaviour<BuildingManager>.instance.GetBuilding(tile);
							if (building == null || !building.HasTag(this.buildingTag))
							{
								if (ConnectivityNetworks.Road.realityLayer.At(tile))
								{
									extent = i;
								}
								else if (World.Block.IsBlocked(tile, BlockReason.CantBuildNetwork) || World.Block.IsBlocked(tile, BlockReason.CantBuild))
								{
									extent = i - 1;
									enclosed = false;
								}
							}
						}
						if (extent > -1)
						{
							if (this.IsNorthernTile(j, i) && extents[2] == -1)
							{
								extents[2] = extent;
								if (extents[2] < maxSizeOfCityBlock)
								{
									searchRadius += maxSizeOfCityBlock - extents[2] + 1;
								}
							}
							if (this.IsEasternTile(j, i) && extents[1] == -1)
							{
								extents[1] = extent;
								if (extents[1] < maxSizeOfCityBlock)
								{
									searchRadius += maxSizeOfCityBlock - extents[1] + 1;
								}
							}
							if (this.IsSouthernTile(j, i) && extents[0] == -1)
							{
								extents[0] = extent;
								if (extents[0] < maxSizeOfCityBlock)
								{
									searchRadius += maxSizeOfCityBlock - extents[0] + 1;
								}
							}
							if (this.IsWesternTile(j, i) && extents[3] == -1)
							{
								extents[3] = extent;
								if (extents[3] < maxSizeOfCityBlock)
								{
									searchRadius += maxSizeOfCityBlock - extents[3] + 1;
								}
							}
						}
					}
				}
				if (extents[3] != -1 && extents[1] != -1 && extents[2] != -1 && extents[0] != -1)
				{
					break;
				}
			}
			if (extents[3] == -1 || extents[1] == -1 || extents[2] == -1 || extents[0] == -1)
			{
				enclosed = false;
			}
			// Sides never found take the largest allowed extent, and every side is capped at
			// MaxSizeOfCityBlock − 1.
			for (int k = 0; k < extents.Length; k++)
			{
				if (extents[k] == -1)
				{
					extents[k] = maxSizeOfCityBlock - 1;
				}
				else
				{
					extents[k] = Mathf.Min(extents[k], maxSizeOfCityBlock - 1);
				}
			}
			// Spans are the sums of opposite extents; a block spanning 2 or less on either axis
			// gets no road.
			if (!(extents[1] + extents[3] > 2) || !(extents[2] + extents[0] > 2))
			{
				return;
			}
			// The axis with the smaller span, or north–south on a tie, is set to 2 + 1; for
			// example, extents of 2 on all four sides become north 2 and south 1.
			if (extents[1] + extents[3] < extents[2] + extents[0])
			{
				if (extents[1] > 1)
				{
					extents[1] = 2;
					extents[3] = 1;
				}
				else if (extents[3] > 1)
				{
					extents[3] = 2;
					extents[1] = 1;
				}
			}
			else if (extents[2] > 1)
			{
				extents[2] = 2;
				extents[0] = 1;
			}
			else if (extents[0] > 1)
			{
				extents[0] = 2;
				extents[2] = 1;
			}
			if (enclosed)
			{
				return;
			}
			// The block runs from minX to maxX and from minY to maxY, and the loop is asked for
			// one tile outside it: for x = 10, west 1 and east 2, that is 10 to 12, passed as 9
			// and 13.
			int minX = coordinates.x - extents[3] + 1;
			int minY = coordinates.y - extents[0] + 1;
			int maxX = coordinates.x + extents[1];
			int maxY = coordinates.y + extents[2];
			int[] path = this.MakePath(minX - 1, minY - 1, maxX + 1, maxY + 1);
			try
			{
				ConnectivityUtils.PlacePath(ConnectivityNetworks.Road.realityLayer, path.ToList(), this.roadTier, this.building.settlement, null);
			}
			catch (Exception ex)
			{
				Debug.LogError(ex);
			}
		}

		/// <summary>
		/// Walks the border of a width × height rectangle from origin: along the bottom row, up the
		/// right column, back along the top row and down the left column, then repeats the first
		/// tile to close the loop. A 4 × 4 border is 16 − 4 = 12 tiles plus the closing one.
		/// </summary>
		private int[] MakePath(int minX, int minY, int maxX, int maxY)
		{
			Int2 origin = new Int2(minX, minY);
			int width = maxX - minX;
			int height = maxY - minY;
			int perimeter = width * height - (width - 2) * (height - 2);
			int[] path = new int[perimeter + 1];
			int count = 0;
			for (int i = 0; i < width; i++)
			{
				path[count++] = Tile.GetIndex(new Int2(i, 0) + origin);
			}
			for (int j = 1; j < height; j++)
			{
				path[count++] = Tile.GetIndex(new Int2(width - 1, j) + origin);
			}
			for (int x = width - 2; x >= 0; x--)
			{
				path[count++] = Tile.GetIndex(new Int2(x, height - 1) + origin);
			}
			for (int y = height - 2; y >= 1; y--)
			{
				path[count++] = Tile.GetIndex(new Int2(0, y) + origin);
			}
			path[count] = path[0];
			return path;
		}

		/// <summary>
		/// Returns the 8r tiles at Chebyshev distance r, starting at (−r, −r): indices 0 to 2r lie
		/// on the low-y row, 2r to 4r on the high-x column, 4r to 6r on the high-y row and 6r to 8r
		/// − 1 on the low-x column. For r = 1 the corners are 0, 2, 4 and 6.
		/// </summary>
		private int[] FillTilesOnOffset(int root, int r)
		{
			Int2 coordinates = Tile.GetCoordinates(root);
			int size = r * 8;
			int[] tiles = new int[size];
			int count = 0;
			int min = -r;
			int max = r;
			for (int i = min; i <= max; i++)
			{
				tiles[count++] = Tile.GetIndex(new Int2(i, min) + coordinates);
			}
			for (int j = min + 1; j <= max; j++)
			{
				tiles[count++] = Tile.GetIndex(new Int2(max, j) + coordinates);
			}
			for (int x = max - 1; x >= min; x--)
			{
				tiles[count++] = Tile.GetIndex(new Int2(x, max) + coordinates);
			}
			for (int y = max - 1; y >= min + 1; y--)
			{
				tiles[count++] = Tile.GetIndex(new Int2(min, y) + coordinates);
			}
			return tiles;
		}

		private bool IsSouthernTile(int tileIndex, int radius)
		{
			return tileIndex >= 0 && tileIndex <= radius * 2;
		}

		private bool IsEasternTile(int tileIndex, int radius)
		{
			return tileIndex >= radius * 2 && tileIndex <= radius * 4;
		}

		private bool IsNorthernTile(int tileIndex, int radius)
		{
			return tileIndex >= radius * 4 && tileIndex <= radius * 6;
		}

		private bool IsWesternTile(int tileIndex, int radius)
		{
			return (tileIndex >= radius * 6 && tileIndex <= radius * 8 - 1) || tileIndex == 0;
		}

		private bool IsCornerTile(int tileIndex, int radius)
		{
			return tileIndex % (radius * 2) == 0;
		}
	}
}
