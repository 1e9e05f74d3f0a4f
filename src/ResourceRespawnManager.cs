/*
 * Counts down and performs the respawning of depleted resource sites and of single resource nodes
 * removed through ScheduleRespawn. When the world is ready it subscribes to depletion events of
 * respawnable sites and to the day-end tick. Each day end decrements both queues and respawns any
 * entry whose counter reaches zero. When a site depletes, its pending node respawns are dropped
 * and the whole site is queued with a random delay. Both queues are saved with the game, with
 * sites referenced by their center tile and prefabs by asset name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class ResourceRespawnManager : ManagerBehaviour<ResourceRespawnManager>, IWorldReadyListener
	{
		/// <summary>
		/// These are pending whole-site respawns. An entry is removed on the day its counter
		/// reaches zero.
		/// </summary>
		[SavegameSerializedAttribute]
		private List<SiteToRespawn> _sitesToRespawn = new List<SiteToRespawn>();

		/// <summary>
		/// These are pending single-node respawns. Entries tied to a site are discarded when that
		/// site depletes, because the whole site is then rebuilt.
		/// </summary>
		[SavegameSerializedAttribute]
		private List<ResourceToRespawn> _resorcesToRespawn = new List<ResourceToRespawn>();

		/// <summary>
		/// This value is passed to each ResourceSpawner, which rejects water tiles whose maximum
		/// height is above 12 minus this depth. With 3, heights above 9 are rejected.
		/// </summary>
		public int minWaterDepth = 3;

		/// <summary>
		/// This value is passed as the spawner's attempt limit when choosing a new site center.
		/// </summary>
		public int panic = 100;
		/// <summary>
		/// Sites with a null resource, or whose generation is not respawnable, are never
		/// subscribed, so their depletion queues nothing. The same subscription is made for new and
		/// loaded worlds.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			foreach (Region region in RegionManager.instance.regions)
			{
				foreach (ResourceSite site in region.resourceSites)
				{
					if (!(site.resource == null))
					{
						if (site.resource.generation.respawnable)
						{
							site.onResourceSiteDepleted += OnResourceSiteDepleted;
						}
					}
				}
			}
			TimeManager.instance.onDayEnd += OnDayEnd;
		}
		/// <summary>
		/// The node leaves the world immediately. Its prefab, site, tile and allowed distance range
		/// are kept so that a new copy can be created after respawnTime day ends.
		/// </summary>
		public void ScheduleRespawn(ResourceNode node, int respawnTime, RangedInt distanceRange)
		{
			_resorcesToRespawn.Add(new ResourceToRespawn
			{
				prefab = node.prefab,
				site = node.resourceSite,
				timeLeft = respawnTime,
				originalTile = Tile.GetIndex(node.transform.position),
				distanceRange = distanceRange
			});
			ResourceNode.Remove(node);
		}
		private void OnDayEnd(GameDate gd)
		{
			for (int i = 0; i < _sitesToRespawn.Count; i++)
			{
				SiteToRespawn respawn = _sitesToRespawn[i];
				// The pre-decrement counts the current day. An entry with timeLeft 1 respawns at
				// the next day end, and entries at 0 or below respawn at once. The entries are
				// class instances, so the decrement changes the queued object itself.
				if (--respawn.timeLeft <= 0)
				{
					// i-- after RemoveAt makes the loop revisit the index that now holds the next
					// entry, so that entry is not skipped.
					_sitesToRespawn.RemoveAt(i--);
					RespawnResourceSite(respawn.site);
				}
			}
			for (int j = 0; j < _resorcesToRespawn.Count; j++)
			{
				ResourceToRespawn respawn2 = _resorcesToRespawn[j];
				if (--respawn2.timeLeft <= 0)
				{
					RespawnResource(respawn2.prefab, respawn2.site, respawn2.originalTile, respawn2.distanceRange);
					_resorcesToRespawn.RemoveAt(j--);
				}
			}
		}
		/// <summary>
		/// The new node is attached to the site only when there is one; a node without a site stays
		/// unattached.
		/// </summary>
		private void RespawnResource(ResourceNode prefab, ResourceSite site, int originalTile, RangedInt distanceRange)
		{
			ResourceNode resourceNode = ResourceNode.Create(prefab, GetRespawnIndex(prefab, site, originalTile, distanceRange));
			site?.AddNode(resourceNode);
		}
		private void RespawnResourceSite(ResourceSite site)
		{
			// Candidate tiles are the region's tiles within respawnRadius of the old center, in
			// random order. On failure, the site is logged and is not queued again.
			if (!new ResourceSpawner(minWaterDepth, panic, GetRespawnRange(site)).PlaceResourceSite(site))
			{
				Debug.LogError($"Failed respawning resource site for {site.resource.name} in region {site.region.regionName}");
			}
			else
			{
				// Passing isFromSavegame false makes Initialize roll a fresh random amount and
				// create a label when the site has nodes.
				site.Initialize(site.region, isFromSavegame: false);
			}
		}
		/// <summary>
		/// The filter truncates the tile distance to an int before the range test. The HashSet
		/// gives the spawner fast Contains and Remove calls and holds no duplicates.
		/// </summary>
		private ICollection<int> GetRespawnRange(ResourceSite site)
		{
			RangedInt respawnRadius = site.resource.generation.respawnRadius;
			return new HashSet<int>(from t in site.region.tiles
				where respawnRadius.IsInRange((int)Tile.Distance(t, site.center))
				select t into c
				orderby UnityEngine.Random.value
				select c);
		}
		private void OnResourceSiteDepleted(ResourceSite resourceSite)
		{
			// Node respawns for this site are cancelled, because the whole site will be placed
			// again. i-- keeps the scan from skipping an entry after a removal.
			for (int i = 0; i < _resorcesToRespawn.Count; i++)
			{
				ResourceToRespawn respawn = _resorcesToRespawn[i];
				if (respawn.site == resourceSite)
				{
					_resorcesToRespawn.RemoveAt(i--);
				}
			}
			int t = resourceSite.resource.generation.respawnTime.RandomInRange(true);
			_sitesToRespawn.Add(new SiteToRespawn
			{
				site = resourceSite,
				timeLeft = t
			});
		}
		/// <summary>
		/// With a site, the scan is centered on site.center and bounded by site.radius; otherwise
		/// it uses the original tile and distanceRange. Offsets run from -max up to max-1, so max 3
		/// scans 36 tiles. A tile is kept only if it is farther than min from the scan center,
		/// within distanceRange of the original tile, free of nodes, and suitable for the prefab.
		/// </summary>
		private int GetRespawnIndex(ResourceNode prefab, ResourceSite site, int originalTile, RangedInt distanceRange)
		{
			int min = ((site != null) ? site.radius.min : distanceRange.min);
			int max = ((site != null) ? site.radius.max : distanceRange.max);
			int tile = site?.center ?? originalTile;
			Vector2Int coordinatesVector = Tile.GetCoordinatesVector(tile);
			List<int> list = ListPool<int>.Get();
			for (int i = -max; i < max; i++)
			{
				for (int j = -max; j < max; j++)
				{
					int index = Tile.GetIndex(new Vector2Int(coordinatesVector.x + i, coordinatesVector.y + j));
					if (Tile.IsValidAndNotBorder(index) && Tile.Distance(index, tile) > (float)min && distanceRange.IsInRange((int)Tile.Distance(index, originalTile)) && !World.ResourceNodes.resourceNodes[index] && IsAppropriate(prefab, index))
					{
						list.Add(index);
					}
				}
			}
			int result = Utils.RandomItem(list, true);
			// The pooled list is returned only after the random pick, because the result has
			// already been copied out of it.
			ListPool<int>.Return(list);
			return result;
		}
		/// <summary>
		/// A tile whose water state matches canSpawnOnWater is accepted. Otherwise the result
		/// depends on canSpawnOnLand. For example, a land tile for a node with canSpawnOnWater true
		/// is accepted only when canSpawnOnLand is true.
		/// </summary>
		private bool IsAppropriate(ResourceNode node, int offsetTile)
		{
			if (World.Water.IsWater(offsetTile) != node.generation.canSpawnOnWater)
			{
				return node.generation.canSpawnOnLand == !World.Water.IsWater(offsetTile);
			}
			return true;
		}
		/// <summary>
		/// The site is found through the region that owns the center tile. On lookup failure an
		/// error is logged and the out value is still returned to the caller.
		/// </summary>
		private static ResourceSite GetSiteFromCenter(int center)
		{
			Region regionByTile = RegionManager.instance.GetRegionByTile(center);
			if (!regionByTile.TryGetResourceSite(center, out var site))
			{
				Debug.LogError($"Unable to load resource site at tile {center} from region {regionByTile.regionName}");
			}
			return site;
		}

		[SavegameSpecialSerialized]
		private class SiteToRespawn : ISavegameSerializable
		{
			public ResourceSite site;

			public int timeLeft;

			/// <summary>
			/// Only the center tile is written, and Deserialize resolves it back to a site. The
			/// write order must match the read order.
			/// </summary>
			public void Serialize(BinaryWriter writer)
			{
				writer.Write(site.center);
				writer.Write(timeLeft);
			}

			public void Deserialize(BinaryReader reader)
			{
				site = GetSiteFromCenter(reader.ReadInt32());
				timeLeft = reader.ReadInt32();
			}
		}

		[SavegameSpecialSerialized]
		private class ResourceToRespawn : ISavegameSerializable
		{
			[SavegameSerializedAttribute]
			public int originalTile;

			[SavegameSerializedAttribute]
			public RangedInt distanceRange;

			[SavegameSerializedAttribute]
			public int timeLeft;

			public ResourceSite site;

			public ResourceNode prefab;

			/// <summary>
			/// The write order is: originalTile, range min, range max, timeLeft, site center (or -1
			/// when there is no site), then the prefab asset name. Deserialize reads them in this
			/// same order.
			/// </summary>
			public void Serialize(BinaryWriter writer)
			{
				writer.Write(originalTile);
				writer.Write(distanceRange.min);
				writer.Write(distanceRange.max);
				writer.Write(timeLeft);
				writer.Write(site?.center ?? -1);
				writer.Write(prefab.name);
			}

			public void Deserialize(BinaryReader reader)
			{
				originalTile = reader.ReadInt32();
				distanceRange = new RangedInt(reader.ReadInt32(), reader.ReadInt32());
				timeLeft = reader.ReadInt32();
				int siteCenter = reader.ReadInt32();
				// The -1 written for a missing site restores a siteless entry instead of looking
				// up a tile.
				site = (siteCenter > -1) ? GetSiteFromCenter(siteCenter) : null;
				prefab = GameData.instance.GetAsset<ResourceNode>(reader.ReadString());
			}
		}
	}
}
