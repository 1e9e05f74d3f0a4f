using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Marks network tiles one-way. A one-way tile keeps a mask of the directions its traffic
	/// leaves toward (0 when it has none): vehicles may not enter it from that side nor leave it
	/// backwards. The state is kept per tile and answers for every layer.
	/// </summary>
	public class OneWayTraversabilityModule : ConnectivityNetworkLayerModule
	{
		protected byte[] _oneWay;
		protected byte[] _directions;

		/// <summary>
		/// Runs before the other modules, so that modules reading these visualization offsets
		/// find them set.
		/// </summary>
		public override int callOrder { get { return -100; } }

		/// <summary>
		/// Bit 0 marks a one-way tile, bit 1 a tile with a direction, bits 2 to 5 the direction
		/// mask of the four straight directions.
		/// </summary>
		public override int visualizationBits { get { return 6; } }

		public override void Initialize(bool isLoadedFromSavegame)
		{
			_oneWay = new byte[World.SizeIndex];
			_directions = new byte[World.SizeIndex];
		}

		public override void RegisterVisualizationStates(ConnectivityNetworkLayerVisualizations viz)
		{
			int offset = visualizationStateOffsets[0];
			// One-way tiles look like their two-way shapes.
			foreach (ulong id in viz.GetMainVisualizationStates().ToArray())
			{
				GameObject prefab = viz.GetVisualizationPrefab(id);
				Register(viz, id | 1UL << offset, prefab);
				for (int dir = 0; dir < 4; dir++)
					Register(viz, id | 1UL << offset | 1UL << offset + 1 | 1UL << offset + 2 + dir, prefab);
			}
		}

		private static void Register(ConnectivityNetworkLayerVisualizations viz, ulong state, GameObject prefab)
		{
			if (!viz.HasVisualization(state))
				viz.RegisterVisualizationPrefab(state, prefab);
		}

		public override ulong ApplyVisualizationState(ulong value, int tile, ref ulong additional)
		{
			int offset = visualizationStateOffsets[0];
			value &= ~(0b111111UL << offset);
			if (_oneWay[tile] == 0)
				return value;
			value |= 1UL << offset;
			ulong mask = (ulong)(_directions[tile] & 0b1111);
			if (mask != 0)
				value |= 1UL << offset + 1 | mask << offset + 2;
			return value;
		}

		public bool IsOneWayTile(int tile, int layer = 0)
		{
			return _oneWay[tile] != 0;
		}

		public bool IsOneWayTile(int x, int y, int layer)
		{
			return Tile.IsValid(x, y) && IsOneWayTile(Tile.GetIndex(x, y), layer);
		}

		public byte GetOneWayDirection(int tile, int layer = 0)
		{
			return _directions[tile];
		}

		/// <summary>
		/// Each tile's traffic leaves toward the next tile of the path; the last tile keeps the
		/// direction of the step into it. With an actor, tiles owned by others are left as they
		/// are.
		/// </summary>
		public void MakePathOneWay(List<int> path, IActor actor)
		{
			for (int i = 0; i < path.Count; i++)
			{
				byte mask = 0;
				if (path.Count > 1)
				{
					int from = i < path.Count - 1 ? path[i] : path[i - 1];
					int to = i < path.Count - 1 ? path[i + 1] : path[i];
					mask = (byte)(1 << GetStepDirection(from, to));
				}
				Set(path[i], 1, mask, actor);
			}
		}

		public void MakePathTwoWay(List<int> path, IActor actor)
		{
			foreach (int tile in path)
				Set(tile, 0, 0, actor);
		}

		private static int GetStepDirection(int from, int to)
		{
			return Tile.IsAdjacent(from, to) ? Tile.GetDirection(from, to) : Tile.GetDirectionNonAdjacent(from, to);
		}

		private void Set(int tile, byte oneWay, byte mask, IActor actor)
		{
			if (!layer.At(tile) || (!ReferenceEquals(actor, null) && layer.GetOwner(tile) != actor))
				return;
			if (_oneWay[tile] == oneWay && _directions[tile] == mask)
				return;
			_oneWay[tile] = oneWay;
			_directions[tile] = mask;
			layer.UpdateTile(tile);
		}

		public override bool IsTraversable(int fromX, int fromY, int toX, int toY)
		{
			int from = Tile.GetIndex(fromX, fromY);
			int to = Tile.GetIndex(toX, toY);
			int dir = Tile.GetDirection(from, to);
			int back = (int)Tile.InvertDirection((Direction)dir);
			// Leaving backwards, or entering a tile from the side its traffic leaves toward.
			if ((_directions[from] & (1 << back)) != 0)
				return false;
			return (_directions[to] & (1 << back)) == 0;
		}

		/// <summary>
		/// A truck's way takes no step that the tiles' directions forbid.
		/// </summary>
		public override int OnVehiclePathfinderGetCost(int from, int to, int currentCost)
		{
			if (currentCost == int.MaxValue || !Tile.IsAdjacent(from, to))
				return currentCost;
			Tile.GetCoordinates(from, out int fromX, out int fromY);
			Tile.GetCoordinates(to, out int toX, out int toY);
			return IsTraversable(fromX, fromY, toX, toY) ? currentCost : int.MaxValue;
		}

		public override void OnPreRemove(int tile)
		{
			_oneWay[tile] = 0;
			_directions[tile] = 0;
		}

		public override void Serialize(BinaryWriter writer)
		{
			Serializer.Serialize(writer, _oneWay);
			Serializer.Serialize(writer, _directions);
		}

		public override void Deserialize(BinaryReader reader)
		{
			_oneWay = (byte[])Serializer.Deserialize(reader);
			_directions = (byte[])Serializer.Deserialize(reader);
		}
	}
}
