using System;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// A run of network tiles between two junctions. flow[i] is the direction of travel into
	/// tiles[i] when driving from the first junction to the second.
	/// </summary>
	public class SignalBlock
	{
		public int[] intersections;
		public int[] tiles = new int[0];
		public Direction[] flow = new Direction[0];
		public SignalState signalState = SignalState.ALL_PASS;
		public ConnectivityNetworkLayer connectivityNetworkLayer;
		public GameObject[] signalVisualizations;
		public Color debugColor = Color.magenta;
		public float debugOffset = 0.1f;

		public SignalBlock(int[] intersections, ConnectivityNetworkLayer layer)
		{
			this.intersections = intersections;
			connectivityNetworkLayer = layer;
			signalVisualizations = new GameObject[intersections.Length];
		}

		/// <summary>
		/// Recomputes the flow from the tile order, starting at the first junction.
		/// </summary>
		public void Update()
		{
			flow = new Direction[tiles.Length];
			int previous = intersections[0];
			for (int i = 0; i < tiles.Length; i++)
			{
				flow[i] = (Direction)Tile.GetDirection(previous, tiles[i]);
				previous = tiles[i];
			}
		}

		public Direction GetFlowAt(int tile)
		{
			int index = Array.IndexOf(tiles, tile);
			return index < 0 ? Direction.Invalid : flow[index];
		}

		public void DestroySignalVisualizations()
		{
			for (int i = 0; i < signalVisualizations.Length; i++)
			{
				if (signalVisualizations[i])
					UnityEngine.Object.Destroy(signalVisualizations[i]);
				signalVisualizations[i] = null;
			}
		}

		public static void Serialize(BinaryWriter writer, SignalBlock block)
		{
			WriteInts(writer, block.intersections);
			WriteInts(writer, block.tiles);
			writer.Write((byte)block.signalState);
		}

		/// <summary>
		/// The layer and the visualizations are set by the caller; the flow is recomputed.
		/// </summary>
		public static SignalBlock Deserialize(BinaryReader reader)
		{
			SignalBlock block = new SignalBlock(ReadInts(reader), null);
			block.tiles = ReadInts(reader);
			block.signalState = (SignalState)reader.ReadByte();
			block.Update();
			return block;
		}

		private static void WriteInts(BinaryWriter writer, int[] values)
		{
			writer.Write(values.Length);
			foreach (int value in values)
				writer.Write(value);
		}

		private static int[] ReadInts(BinaryReader reader)
		{
			int[] values = new int[reader.ReadInt32()];
			for (int i = 0; i < values.Length; i++)
				values[i] = reader.ReadInt32();
			return values;
		}
	}
}
