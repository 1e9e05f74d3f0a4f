using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
	public class WorldGenerationTests
	{
		static T Asset<T>(System.Action<T> fill) where T : ScriptableObject
		{
			var asset = ScriptableObject.CreateInstance<T>();
			fill(asset);
			GameData.instance.RegisterObject(asset);
			return asset;
		}

		static void Set(object o, string field, object value) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(o, value);

		[Fact]
		public void GeneratesTilesRegionsResourcesAndSettlements()
		{
			if (!Resources.Load<GameData>("GDB"))
				Resources.Register("GDB", ScriptableObject.CreateInstance<GameData>());
			var node = EngineLoop.NewPrefab("ore").AddComponent<ResourceNode>();
			node.visuals = node.gameObject.AddComponent<ResourceNodeVisuals>();
			node.generation = Asset<ResourceNodeGeneration>(g => { g.minDensity = 2; g.maxDensity = 3; g.spawnRadius = new RangedInt(1, 3); g.initialAmountMap = new[] { new RangedInt(10, 20) }; });
			Asset<Theme>(t => t.resourceNodeVisualizations.Add(new Theme.ResourceNodeVisualizations { resourceNode = node, visualizations = { EngineLoop.NewPrefab("rock") } }));
			var type = Asset<SettlementType>(t => { });
			Asset<SettlementTier>(t => t.threshold = new RangedInt(100, 200)).OnGameDataLoaded();
			var town = EngineLoop.NewPrefab("town");
			town.AddComponent<SettlementGrowth>();
			var config = Asset<SettlementConfig>(c => { c.appliesTo = new[] { type }; c.settlementPrefab = town.AddComponent<Settlement>(); });

			var managers = new GameObject("managers");
			managers.AddComponent<GameParametersManager>().world = new WorldParameters { regionSize = 1f, settlementNames = Asset<SettlementNameList>(n => n.names = new List<string> { "A", "B", "C" }) };
			var regionPrefab = EngineLoop.NewPrefab("region").AddComponent<Region>();
			var border = EngineLoop.NewPrefab("border");
			Set(border.AddComponent<RegionBorderRenderer>(), "renderer", border.AddComponent<LineRenderer>());
			var regionManager = managers.AddComponent<RegionManager>();
			Set(regionManager, "_regionPrefab", regionPrefab);
			Set(regionManager, "_borderPrefab", border.GetComponent<RegionBorderRenderer>());
			Set(managers.AddComponent<SettlementManager>(), "_config", config);
			managers.AddComponent<ActorManager>();
			managers.AddComponent<PermitManager>().fullPermit = Asset<PermitType>(p => { });
			LocalizedTextTable.instance.managingTheMap = "{0}";

			var composition = EngineLoop.NewPrefab("composition");
			composition.AddComponent<WGComposition>();
			composition.AddComponent<WGBaseLand>();
			var coast = composition.AddComponent<WGCoastline>();
			coast.queue = 1;
			coast.coasts = WGCoastline.CoastAmount.Two;
			coast.settings = new[] { new WGCoastline.SettingEntry { worldSize = 128 } };
			composition.AddComponent<WGSmooth>().queue = 2;
			composition.AddComponent<WGWorldFinish>().queue = 3;
			var regions = composition.AddComponent<WGRegions>();
			regions.queue = 4;
			regions.sizes = new[] { new WGRegions.RegionSize { regionSize = new RangedFloat(0.25f, 0.3f) } };
			var resources = composition.AddComponent<WGResources>();
			resources.queue = 5;
			resources.minDistanceToRegionCenter = 4;
			resources.regionTypes = new[] { new WGResources.RegionType { resources = new[] { new WGResources.ResourceSpawnInfo { resource = node } } } };
			resources.resourceFrequency = new[] { new RangedInt(2, 3) };
			var settlements = composition.AddComponent<WGSettlements>();
			settlements.queue = 6;
			Set(settlements, "_generatorConfig", Asset<SettlementGeneratorConfig>(c => Set(c, "_initialPopulation", new[] { new SettlementPopulationRange { minPopulation = 100, maxPopulation = 500, coverage = 1 } })));

			var world = new GameObject("world").AddComponent<World>();
			foreach (var part in new[] { typeof(WorldHeight), typeof(WorldWater), typeof(WorldVisuals), typeof(WorldBiomes), typeof(WorldBlock), typeof(WorldResourceNodes), typeof(WorldNetworks), typeof(Terraforming) })
				world.gameObject.AddComponent(part);
			world.visuals.regionMaterial = new Material((Shader)null);
			world.size = 128;
			world.PrepareWorld();
			try
			{
				var values = new Dictionary<WGUserSpecification.BehaviourFieldIdentifier, object> { [new WGUserSpecification.BehaviourFieldIdentifier(typeof(WGSmooth), "heightSmoothingPasses")] = 2 };
				var generation = world.Generate(new WGUserSpecification(composition, values).InstantiateParameterizedComposition(), 42);
				while (generation.MoveNext()) { }
				Assert.True(World.Height.GetHeightData().Distinct().Count() > 1);
				// WGWorldFinish leaves no step of more than one level between neighbouring corners inside the map.
				var h = World.Height.GetHeightData();
				int w = World.Size + 1;
				Assert.DoesNotContain(Enumerable.Range(2 * w, (w - 5) * w).Where(i => i % w >= 2 && i % w < w - 3), i => System.Math.Abs(h[i] - h[i + 1]) > 1 || System.Math.Abs(h[i] - h[i + w]) > 1);
				Assert.Contains(World.Block.blocked, b => (b & BlockReason.Land) != 0);
				Assert.Contains(World.Block.blocked, b => (b & BlockReason.Water) != 0);
				Assert.NotEmpty(RegionManager.instance.regions);
				Assert.All(RegionManager.instance.regions, r => Assert.NotEmpty(r.tiles));
				Assert.Contains(World.ResourceNodes.resourceNodes, n => n && !World.Water.IsWater(Tile.GetIndex(n.transform.position)));
				Assert.NotEmpty(SettlementManager.instance.settlements);
			}
			finally
			{
				foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
					Object.Destroy(root);
				EngineLoop.RunFrame();
			}
		}
	}
}
