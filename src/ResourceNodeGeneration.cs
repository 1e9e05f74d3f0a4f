/*
 * Asset holding spawn and respawn parameters for one resource node type, including the
 * per-difficulty ranges that set a node's starting amount.
 */
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu(menuName = "Rise of Industry/ResourceNodeGeneration")]
	public class ResourceNodeGeneration : ScriptableObject {
		//spawn
		public int minDensity, maxDensity;
		public RangedInt[] initialAmountMap;
		public enum SpawnType {Land, Water}
		public SpawnType spawnType;
		public RangedInt spawnRadius;
		public BlockReason blockReason;

		//respawn
		public bool respawnable;
		public RangedInt respawnRadius;
		public RangedInt respawnTime;
		public float spawnedAmountMultiplier = 1f;
		
		public bool canSpawnOnLand => spawnType == SpawnType.Land;
		public bool canSpawnOnWater => spawnType == SpawnType.Water;

		/// <summary>
		/// difficulty must be a valid index into initialAmountMap; the draw uses the world's
		/// deterministic random source.
		/// </summary>
		public int GetInitialAmount(int difficulty) {
			return World.instance.deterministicRandom.Next(initialAmountMap[difficulty].min, initialAmountMap[difficulty].max);
		}
	}
}
