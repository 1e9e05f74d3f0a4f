using System.Linq;
using System.Reflection;
using ProjectAutomata;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// The standard world composition: the game's generation steps on one prefab, with a setting for each map size that the
	/// world options offer. It is made once the content has loaded, since its resource spawns list the resource nodes in GameData.
	/// </summary>
	public static class Composition
	{
		/// <summary>The map sizes that the world options offer, smallest first.</summary>
		public static readonly int[] mapSizes = { 128, 256, 512 };

		/// <summary>Makes the composition prefab from the content now in GameData (the settlement configs are looked up by WGSettlements itself).</summary>
		public static GameObject Standard()
		{
			GameObject composition = EngineLoop.NewPrefab("StandardComposition");
			composition.AddComponent<WGComposition>();
			composition.AddComponent<WGBaseLand>();

			WGCoastline coast = composition.AddComponent<WGCoastline>();
			coast.queue = 1;
			coast.coasts = WGCoastline.CoastAmount.Two;
			coast.settings = new[]
			{
				new WGCoastline.SettingEntry { worldSize = 128, maxCoastWidth = 6 },
				new WGCoastline.SettingEntry { worldSize = 256 },
				new WGCoastline.SettingEntry { worldSize = 512, minCoastWidth = 5, maxCoastWidth = 15 },
			};

			// Two passes, the smoothing's standard preset.
			WGSmooth smooth = composition.AddComponent<WGSmooth>();
			smooth.queue = 2;
			smooth.heightSmoothingPasses = 2;
			composition.AddComponent<WGWorldFinish>().queue = 3;

			// Region centres lie a share of the map size apart: the larger the map, the smaller the share.
			WGRegions regions = composition.AddComponent<WGRegions>();
			regions.queue = 4;
			regions.generalLocalizations = Scenes.generalLocalizations;
			regions.sizes = new[]
			{
				new WGRegions.RegionSize { regionSize = new RangedFloat(0.2f, 0.25f), mapSizeThreshold = 0 },
				new WGRegions.RegionSize { regionSize = new RangedFloat(0.15f, 0.18f), mapSizeThreshold = 256 },
				new WGRegions.RegionSize { regionSize = new RangedFloat(0.08f, 0.1f), mapSizeThreshold = 512 },
			};

			// One region type that may hold every resource node; the sites a region gets, by the difficulty's resource frequency (0 high .. 2 low).
			WGResources resources = composition.AddComponent<WGResources>();
			resources.queue = 5;
			resources.minDistanceToRegionCenter = 8;
			resources.regionTypes = new[]
			{
				new WGResources.RegionType
				{
					minCoverage = 1f,
					resources = GameData.instance.GetAssets<ResourceNode>().Select(node => new WGResources.ResourceSpawnInfo { resource = node }).ToArray(),
				},
			};
			resources.resourceFrequency = new[] { new RangedInt(3, 4), new RangedInt(2, 3), new RangedInt(1, 2) };

			// The state's roads between the region centres and to the map's borders, with the state's depot.
			WGRegionConnections connections = composition.AddComponent<WGRegionConnections>();
			connections.queue = 5;
			connections._statePrefab = GameData.instance.GetAsset<Building>("statedepot");

			WGSettlements settlements = composition.AddComponent<WGSettlements>();
			settlements.queue = 6;
			SettlementGeneratorConfig generator = Scenes.Asset<SettlementGeneratorConfig>("SettlementGenerator", c => Set(c, "_initialPopulation", new[]
			{
				new SettlementPopulationRange { minPopulation = 200, maxPopulation = 600, coverage = 0.7f },
				new SettlementPopulationRange { minPopulation = 600, maxPopulation = 1500, coverage = 0.3f },
			}));
			Set(settlements, "_generatorConfig", generator);
			return composition;
		}

		static void Set(object o, string field, object value) => GameScene.Set(o, field, value);
	}
}
