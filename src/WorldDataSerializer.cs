/*
 * Converts a WorldData object to and from a JSON file on disk. Nested serializable structs mirror
 * each runtime export type: asset references become asset names, and large arrays become packed
 * strings. Saving runs FromRuntimeType down the struct tree and writes the result; loading reads
 * the JSON back and calls the Populate and Get methods to rebuild runtime objects, resolving names
 * through ContentCreationUtil. Pack and UnPack turn each array into Base64 text of an
 * LZ4-compressed BinaryFormatter payload, and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
	public class WorldDataSerializer
	{
		/// <summary>
		/// Top-level JSON shape. Any asset is held only by its name, and heightmap, water and biome
		/// grids are held as packed strings.
		/// </summary>
		[Serializable]
		public struct WorldDataModel
		{
			public ExportedBuildingModel[] buildings;

			/// <summary>
			/// Product asset names. This stays null when the runtime array is null, and Populate
			/// turns it back into an empty array.
			/// </summary>
			public string[] productsAlwaysSoldByShops;

			/// <summary>
			/// Comma-joined integers, for example [3, 7] becomes "3,7", or null when the runtime
			/// array is null.
			/// </summary>
			public string stateConnections;

			public ExportedResourceModel[] resourcesTable;

			public ExportedRegionModel[] regions;

			public ExportedRoadListModel[] roads;

			/// <summary>
			/// Base64 packed byte[]; waterPacked holds a uint[] and biomesPacked a byte[], matching
			/// the types UnPack is asked for in Populate.
			/// </summary>
			public string heightPacked;

			public string waterPacked;

			public string biomesPacked;

			/// <summary>
			/// Builds the whole model in one pass. Nested lists use each nested struct's
			/// FromRuntimeType, and resources are grouped rather than copied one by one.
			/// </summary>
			public static WorldDataModel FromRuntimeType(WorldData data)
			{
				return new WorldDataModel
				{
					regions = data.regions.Select(ExportedRegionModel.FromRuntimeType).ToArray(),
					biomesPacked = WorldDataSerializer.Pack(data.biomes),
					buildings = data.buildings.Select(ExportedBuildingModel.FromRuntimeType).ToArray(),
					productsAlwaysSoldByShops = data.productsAlwaysSoldByShops?.Select((ProductDefinition p) => ((Object)p).name).ToArray(),
					stateConnections = ((data.stateConnections != null) ? string.Join(",", data.stateConnections) : null),
					heightPacked = WorldDataSerializer.Pack(data.height),
					waterPacked = WorldDataSerializer.Pack(data.water),
					resourcesTable = BuildResourcesTable(data),
					roads = data.roads.Select(ExportedRoadListModel.FromRuntimeType).ToArray()
				};
			}

			/// <summary>
			/// Groups resources by prefab and root flag so each group stores one packed tile list.
			/// For example, A/root/5, A/root/9 and A/non-root/5 become two entries: (A, true) with
			/// [5, 9] and (A, false) with [5].
			/// </summary>
			private static ExportedResourceModel[] BuildResourcesTable(WorldData data)
			{
				Dictionary<(ResourceNode, bool), List<int>> dictionary = new Dictionary<(ResourceNode, bool), List<int>>();
				WorldData.ExportedResource[] resources = data.resources;
				for (int i = 0; i < resources.Length; i++)
				{
					WorldData.ExportedResource exportedResource = resources[i];
					// The tuple key compares both the prefab reference and the flag, so the same
					// prefab splits into root and non-root groups.
					if (!dictionary.TryGetValue((exportedResource.prefab, exportedResource.isRootNode), out List<int> value))
					{
						List<int> tiles = new List<int>();
						tiles.Add(exportedResource.tile);
						value = tiles;
						dictionary.Add((exportedResource.prefab, exportedResource.isRootNode), value);
					}
					else
					{
						value.Add(exportedResource.tile);
					}
				}
				return dictionary.Select((KeyValuePair<(ResourceNode, bool), List<int>> p) => new ExportedResourceModel
				{
					prefab = ((Object)p.Key.Item1).name,
					isRootNode = p.Key.Item2,
					tiles = WorldDataSerializer.Pack(p.Value.ToArray())
				}).ToArray();
			}

			/// <summary>
			/// Reverses BuildResourcesTable by unpacking each entry's tile list and emitting one
			/// ExportedResource per tile, with the shared prefab and root flag.
			/// </summary>
			private static WorldData.ExportedResource[] ExtractResourcesTable(ExportedResourceModel[] table)
			{
				List<WorldData.ExportedResource> list = new List<WorldData.ExportedResource>(table.Sum((ExportedResourceModel e) => e.tiles.Length));
				ExportedResourceModel[] array = table;
				for (int i = 0; i < array.Length; i++)
				{
					ExportedResourceModel exportedResourceModel = array[i];
					// The prefab name is resolved once per group, not once per tile.
					ResourceNode prefab = ContentCreationUtil.ResolveGameDataAsset<ResourceNode>(exportedResourceModel.prefab);
					int[] tiles = WorldDataSerializer.UnPack<int[]>(exportedResourceModel.tiles);
					foreach (int tile in tiles)
					{
						list.Add(new WorldData.ExportedResource
						{
							prefab = prefab,
							tile = tile,
							isRootNode = exportedResourceModel.isRootNode
						});
					}
				}
				return list.ToArray();
			}

			/// <summary>
			/// Overwrites the matching fields of an existing WorldData in place instead of creating
			/// a new instance.
			/// </summary>
			public void Populate(WorldData data)
			{
				data.regions = regions.Select((ExportedRegionModel r) => r.Get()).ToArray();
				data.buildings = buildings.Select((ExportedBuildingModel b) => b.Get()).ToArray();
				// A missing product list comes back as an empty array, so callers see an empty
				// array rather than null.
				data.productsAlwaysSoldByShops = WorldDataSerializer.NewOrEmpty(productsAlwaysSoldByShops?.Select(ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>).ToArray());
				// Empty pieces are dropped, so "3,,7" gives [3, 7]. A non-numeric piece makes
				// int.Parse throw FormatException, and a null string leaves the result null.
				data.stateConnections = stateConnections?.Split(new char[1]
				{
					','
				}, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse)
					.ToArray();
				data.height = WorldDataSerializer.UnPack<byte[]>(heightPacked);
				data.water = WorldDataSerializer.UnPack<uint[]>(waterPacked);
				data.biomes = WorldDataSerializer.UnPack<byte[]>(biomesPacked);
				// Expands grouped resource entries back into one record per tile.
				data.resources = ExtractResourcesTable(resourcesTable);
				data.roads = roads.Select((ExportedRoadListModel r) => r.Get()).ToArray();
			}
		}

		[Serializable]
		public struct ExportedRoadListModel
		{
			public string settlement;

			/// <summary>
			/// Each packed field holds a separate Base64 blob. Roads and tiers unpack as int[] and
			/// connectivity as byte[].
			/// </summary>
			public string roadsPacked;

			public string tiersPacked;

			public string connectivityPacked;

			public static ExportedRoadListModel FromRuntimeType(WorldData.ExportedRoadList data)
			{
				return new ExportedRoadListModel
				{
					settlement = data.settlement,
					roadsPacked = WorldDataSerializer.Pack(data.roads),
					tiersPacked = WorldDataSerializer.Pack(data.tiers),
					connectivityPacked = WorldDataSerializer.Pack(data.connectivity)
				};
			}

			/// <summary>
			/// Builds the runtime road list by unpacking each field. An empty or null packed string
			/// becomes a null array.
			/// </summary>
			public WorldData.ExportedRoadList Get()
			{
				return new WorldData.ExportedRoadList
				{
					settlement = settlement,
					roads = WorldDataSerializer.UnPack<int[]>(roadsPacked),
					tiers = WorldDataSerializer.UnPack<int[]>(tiersPacked),
					connectivity = WorldDataSerializer.UnPack<byte[]>(connectivityPacked)
				};
			}
		}

		[Serializable]
		public struct ExportedRegionModel
		{
			public int center;

			public ColorModel color;

			public bool hasSettlement;

			public string settlementName;

			public int settlementPopulation;

			public string settlementType;

			public bool grantPermitToPlayer;

			public PermitType permit;

			public string config;

			public ExportedResourceSiteModel[] sites;

			public string tilesPacked;

			/// <summary>
			/// Settlement type and config are stored by asset name. The null-conditional access
			/// writes null when the runtime reference is null.
			/// </summary>
			public static ExportedRegionModel FromRuntimeType(WorldData.ExportedRegion data)
			{
				return new ExportedRegionModel
				{
					center = data.center,
					tilesPacked = WorldDataSerializer.Pack(data.tiles),
					hasSettlement = data.hasSettlement,
					settlementName = data.settlementName,
					settlementPopulation = data.settlementPopulation,
					settlementType = ((Object)data.settlementType)?.name,
					grantPermitToPlayer = data.grantPermitToPlayer,
					permit = data.permit,
					config = ((Object)data.config)?.name,
					sites = data.sites.Select(ExportedResourceSiteModel.FromRuntimeType).ToArray()
				};
			}

			/// <summary>
			/// Resolves the named assets and unpacks the region's tile list. Nested sites are
			/// rebuilt with their own Get.
			/// </summary>
			public WorldData.ExportedRegion Get()
			{
				return new WorldData.ExportedRegion
				{
					center = center,
					tiles = WorldDataSerializer.UnPack<int[]>(tilesPacked),
					hasSettlement = hasSettlement,
					settlementName = settlementName,
					settlementPopulation = settlementPopulation,
					settlementType = ContentCreationUtil.ResolveGameDataAsset<SettlementType>(settlementType),
					grantPermitToPlayer = grantPermitToPlayer,
					permit = permit,
					config = ContentCreationUtil.ResolveGameDataAsset<SettlementConfig>(config),
					sites = sites.Select((ExportedResourceSiteModel x) => x.Get()).ToArray()
				};
			}
		}

		[Serializable]
		public struct ExportedResourceSiteModel
		{
			public string resource;

			public int center;

			public int amount;

			/// <summary>
			/// Tile indices joined by commas, for example [4, 12] becomes "4,12", and an empty
			/// array becomes "".
			/// </summary>
			public string nodeTiles;

			public static ExportedResourceSiteModel FromRuntimeType(WorldData.ExportedResourceSite obj)
			{
				return new ExportedResourceSiteModel
				{
					resource = ((Object)obj.resource).name,
					center = obj.center,
					amount = obj.amount,
					nodeTiles = string.Join(",", obj.nodeTiles)
				};
			}

			/// <summary>
			/// Splitting with RemoveEmptyEntries turns "" back into an empty array, so empty node
			/// lists survive a save and reload.
			/// </summary>
			public WorldData.ExportedResourceSite Get()
			{
				return new WorldData.ExportedResourceSite
				{
					resource = ContentCreationUtil.ResolveGameDataAsset<ResourceNode>(resource),
					center = center,
					amount = amount,
					nodeTiles = nodeTiles.Split(new char[1]
					{
						','
					}, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray()
				};
			}
		}

		[Serializable]
		public struct ExportedBuildingModel
		{
			public string guid;

			public string prefab;

			public int tile;

			public byte rotation;

			public string nameOverride;

			public bool playerOwned;

			public string settlement;

			public string context;

			public string recipe;

			public ExportedJobModel[] manualDestinations;

			public string[] storage;

			public static ExportedBuildingModel FromRuntimeType(WorldData.ExportedBuilding data)
			{
				return new ExportedBuildingModel
				{
					guid = data.guid,
					prefab = ((Object)data.prefab).name,
					tile = data.tile,
					rotation = data.rotation,
					nameOverride = data.nameOverride,
					playerOwned = data.playerOwned,
					settlement = data.settlement,
					context = data.context,
					recipe = ((Object)data.recipe)?.name,
					manualDestinations = data.manualDestinations?.Select(ExportedJobModel.FromRuntimeType).ToArray(),
					storage = data.storage?.Select((ProductDefinition p) => ((Object)p).name).ToArray()
				};
			}

			/// <summary>
			/// Recipe is resolved only when a name was stored, so a null name gives a null Recipe.
			/// Missing destination and storage lists come back as empty arrays.
			/// </summary>
			public WorldData.ExportedBuilding Get()
			{
				return new WorldData.ExportedBuilding
				{
					guid = guid,
					prefab = ContentCreationUtil.ResolveGameDataAsset<Building>(prefab),
					tile = tile,
					rotation = rotation,
					nameOverride = nameOverride,
					playerOwned = playerOwned,
					settlement = settlement,
					context = context,
					recipe = ((recipe != null) ? ContentCreationUtil.ResolveGameDataAsset<Recipe>(recipe) : ((Recipe)null)),
					manualDestinations = WorldDataSerializer.NewOrEmpty(manualDestinations?.Select((ExportedJobModel j) => j.Get()).ToArray()),
					storage = WorldDataSerializer.NewOrEmpty(storage?.Select(ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>).ToArray())
				};
			}
		}

		[Serializable]
		public struct ExportedJobModel
		{
			public string origin;

			public string destination;

			public string product;

			public int amount;

			/// <summary>
			/// Origin and destination are copied as strings, while the product is written by asset
			/// name and resolved again in Get.
			/// </summary>
			public static ExportedJobModel FromRuntimeType(WorldData.ExportedJob data)
			{
				return new ExportedJobModel
				{
					origin = data.origin,
					destination = data.destination,
					product = ((Object)data.product).name,
					amount = data.amount
				};
			}

			public WorldData.ExportedJob Get()
			{
				return new WorldData.ExportedJob
				{
					origin = origin,
					destination = destination,
					product = ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>(product),
					amount = amount
				};
			}
		}

		[Serializable]
		public struct ColorModel
		{
			public float r;

			public float g;

			public float b;

			/// <summary>
			/// Struct constructors must assign every field before use, and `this = default` covers
			/// that before r, g and b are set.
			/// </summary>
			public ColorModel(Color color)
			{
				this = default(ColorModel);
				r = color.r;
				g = color.g;
				b = color.b;
			}

			/// <summary>
			/// Only RGB is stored. This Unity constructor sets alpha to 1, so any other alpha is
			/// not kept.
			/// </summary>
			public Color ToColor()
			{
				return new Color(r, g, b);
			}
		}

		/// <summary>
		/// One group from BuildResourcesTable. tiles is the packed int[] of every tile that shares
		/// this prefab and root flag.
		/// </summary>
		[Serializable]
		public struct ExportedResourceModel
		{
			public string prefab;

			public string tiles;

			public bool isRootNode;
		}

		/// <summary>
		/// Admits only the packed field's own type; a packed field that names any other type is refused.
		/// </summary>
		private class PackedTypeBinder : SerializationBinder
		{
			private readonly Type type;

			public PackedTypeBinder(Type type)
			{
				this.type = type;
			}

			/// <summary>
			/// Builds the assembly-qualified name the formatter asks about. Any result that is not
			/// exactly the expected type ends the read with SerializationException.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type bound = Type.GetType(typeName + ", " + assemblyName);
				if (bound != type)
				{
					throw new SerializationException("Type not read from a world file: " + typeName + ", " + assemblyName);
				}
				return bound;
			}
		}

		public const bool CompressWorldDataFile = false;

		public const bool CompressPacked = true;

		/// <summary>
		/// Converts to the model first, then creates or truncates the file and writes the model as
		/// indented JSON through the StreamWriter.
		/// </summary>
		public static void Serialize(string path, WorldData worldData)
		{
			WorldDataModel worldDataModel = WorldDataModel.FromRuntimeType(worldData);
			JsonSerializer jsonSerializer = CreateSerializer();
			using Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
			using LZ4.LZ4Stream lz4Stream = new LZ4.LZ4Stream(stream, CompressionMode.Compress);
			using StreamWriter textWriter = new StreamWriter(stream);
			jsonSerializer.Serialize(textWriter, worldDataModel);
		}

		/// <summary>
		/// FileMode.Open needs an existing file. The JSON is read into a WorldDataModel, whose
		/// Populate then writes into the given WorldData.
		/// </summary>
		public static void Populate(string path, WorldData data)
		{
			JsonSerializer jsonSerializer = CreateSerializer();
			using Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
			using LZ4.LZ4Stream lz4Stream = new LZ4.LZ4Stream(stream, CompressionMode.Decompress);
			using StreamReader reader = new StreamReader(stream);
			using JsonTextReader jsonReader = new JsonTextReader(reader);
			WorldDataModel worldDataModel = jsonSerializer.Deserialize<WorldDataModel>(jsonReader);
			worldDataModel.Populate(data);
		}

		/// <summary>
		/// Writing and reading share this configuration. Indentation affects only the written
		/// layout.
		/// </summary>
		private static JsonSerializer CreateSerializer()
		{
			return new JsonSerializer
			{
				Formatting = Formatting.Indented
			};
		}

		/// <summary>
		/// Turns null into a zero-length array of the same element type and returns any other array
		/// unchanged.
		/// </summary>
		private static T[] NewOrEmpty<T>(T[] val)
		{
			return val ?? new T[0];
		}

		/// <summary>
		/// Null input becomes an empty string, which UnPack reads back as the default value.
		/// </summary>
		private static string Pack<T>(T data)
		{
			if (data == null)
			{
				return string.Empty;
			}
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			using MemoryStream memoryStream = new MemoryStream();
			// The inner block closes the LZ4 stream before ToArray, so its last compressed data is
			// in the memory stream when it is read.
			using (LZ4.LZ4Stream stream = new LZ4.LZ4Stream(memoryStream, CompressionMode.Compress, LZ4.LZ4StreamFlags.HighCompression))
			{
				binaryFormatter.Serialize(stream, data);
			}
			return Convert.ToBase64String(memoryStream.ToArray());
		}

		/// <summary>
		/// Reverses Pack: Base64 decode, LZ4 decompress, then BinaryFormatter deserialize. A null
		/// or empty string returns def, which is null for the array types used here.
		/// </summary>
		private static T UnPack<T>(string raw, T def = default(T))
		{
			if (string.IsNullOrEmpty(raw))
			{
				return def;
			}
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			// The binder accepts only T, so a payload that names another type fails instead of
			// being built.
			binaryFormatter.Binder = new PackedTypeBinder(typeof(T));
			byte[] buffer = Convert.FromBase64String(raw);
			using Stream stream = new MemoryStream(buffer);
			using Stream lz4Stream = new LZ4.LZ4Stream(stream, CompressionMode.Decompress, LZ4.LZ4StreamFlags.HighCompression);
			return (T)binaryFormatter.Deserialize(lz4Stream);
		}
	}
}
