/*
 * Keeps one tier byte per tile and maps it to a cost multiplier, a movement coefficient and
 * visualization prefabs taken from tiers. The tier is packed into four bits of each tile's
 * visualization state id. RegisterVisualizationStates therefore registers, for every tier from 1
 * upward, a copy of each base state with those bits set, swapping in the tier's replacement prefab
 * where one matches. Placing or removing a tile resets it to tier 0; SetTier and SetTierPath
 * change it and ask the layer to update the tile. Only the raw array is saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class TierModule : ConnectivityNetworkLayerModule
	{
		public TierConfig[] tiers;

		protected byte[] tileTiers;

		public override int callOrder { get { return 2000; } }

		public override int visualizationBits { get { return 4; } } // Up to 16 tiers

		public double GetCostMultiplier(int tier) { return tiers[tier].costMultiplier; }

		public override void RegisterVisualizationStates(ConnectivityNetworkLayerVisualizations viz)
		{
			// Taken before the loop, so the ids registered for higher tiers are not themselves
			// re-tiered.
			ulong[] originalStates = viz.GetMainVisualizationStates().ToArray(); // clone 
			for (ushort i = 1; i < tiers.Length; ++i) // Note that we deliberately skip tier 0, as it has to have ids as in the original connectivity network mapping.
			{
				TierConfig config = tiers[i];

				foreach (ulong id in originalStates)
				{
					GameObject prefab = viz.GetVisualizationPrefab(id);
					VisualizationReplacement replacement = config.replacements.Where(r => r.obj == prefab).FirstOrDefault();
					if (replacement != null)
						prefab = replacement.replacement;
					ulong additional = 0;
					ulong newId = _ApplyVisualizationState(id, i, ref additional);
					viz.RegisterVisualizationPrefab(newId, prefab);
				}
			}
		}

		public override void Initialize(bool isLoadedFromSavegame)
		{
			// One byte per world tile; Deserialize replaces this array with the saved one.
			tileTiers = new byte[World.SizeIndex];
		}

		public override ulong ApplyVisualizationState(ulong value, int tile, ref ulong additional)
		{
			return _ApplyVisualizationState(value, tileTiers[tile], ref additional);
		}

		protected virtual ulong _ApplyVisualizationState(ulong value, ushort tier, ref ulong additional)
		{
			// Tiers are masked to four bits. Example: tier 5 with offset 8 clears bits 8–11 and
			// ORs in 5 << 8 = 0x500.
			ulong add = ((ulong)(tier & 0b1111UL));
			add = add << visualizationStateOffsets[0];
			value = (value & ~(0b1111UL << visualizationStateOffsets[0])) | add;
			return value;
		}

		public override void OnPreRemove(int tile)
		{
			tileTiers[tile] = 0;
		}

		public override void OnPrePlace(int tile, byte connectivity, IActor owner = null)
		{
			tileTiers[tile] = 0;
		}

		public void SetTier(int tile, byte tier)
		{
			tileTiers[tile] = tier;
			layer.UpdateTile(tile);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public byte GetTier(int tile)
		{
			return tileTiers[tile];
		}

		public void SetTierPath(List<int> path, byte tier, IActor ownershipFilter = null)
		{
			// A pooled list that is returned to the pool at the end.
			List<int> actualPath = ListPool<int>.Get();
			PathHelper.FillWormholes(path, actualPath, true, true);
			// With no filter, every tile on the path is set; otherwise tiles owned by anyone else
			// are skipped.
			bool checkOwner = !ReferenceEquals(ownershipFilter, null);
			for (int i = 0; i < actualPath.Count; ++i)
			{
				int actualTile = actualPath[i];
				if (checkOwner && layer.GetOwner(actualTile) != ownershipFilter)
					continue;
				SetTier(actualTile, tier);
			}
			ListPool<int>.Return(actualPath);
		}

		/// <summary>
		/// Sums, over present tiles not already at the target tier, the new per-tile cost minus the
		/// old one. Example: connectionCost 10, 8 directions and multipliers 1 to 1.5 give 120 − 80
		/// = 40 per tile; a downgrade gives a negative cost.
		/// </summary>
		public double GetUpdateCost(List<int> path, int tier)
		{
			double cost = 0;
			for (int i = 0; i < path.Count; ++i)
			{
				int tile = path[i];
				if (!layer.At(tile))
					continue;
				int upgradeTarget = GetTier(tile);
				if (upgradeTarget == tier)
					continue;
				double before = tiers[upgradeTarget].costMultiplier * layer.connectionCost * network.possibleConnectionDirections;
				double after = tiers[tier].costMultiplier * layer.connectionCost * network.possibleConnectionDirections;
				cost += (after - before);
			}
			return cost;
		}
		
		public override void OnGetMovementCoefficient(int tile, ref float currentCoeff)
		{
			// The coefficient is replaced, not multiplied.
			currentCoeff = tiers[GetTier(tile)].movementCoefficient;
		}

		public override void Serialize(BinaryWriter writer)
		{
			Serializer.Serialize(writer, tileTiers);
		}

		public override void Deserialize(BinaryReader reader)
		{
			tileTiers = (byte[])Serializer.Deserialize(reader);
		}

		[Serializable]
		public class TierConfig
		{
			public VisualizationReplacement[] replacements;
			public double costMultiplier;
			public float movementCoefficient;
		}

		[Serializable]
		public class VisualizationReplacement
		{
			public GameObject obj;
			public GameObject replacement;
		}
	}
}
