/*
 * Loads content files into the game data through a content loader and reads the resulting assets
 * back from GameData. Each test quits before and after, so it begins with no scene objects and a
 * fresh game data. A loader is driven by starting a mod, loading one file, then finishing the mod.
 */
using System;
using ProjectAutomata;
using UnityEngine;
using Path = System.IO.Path;
using Xunit;

namespace Tests
{
	public class ContentTests
	{
		[Fact]
		public void ProductFileIsReadIntoGameData()
		{
			GameStart.Quit();
			var loader = new GameObject("mods").AddComponent<ContentLoader>();

			loader.StartLoadingMod();
			// The example mod's product file is read from the test output folder, and the asset is
			// then looked up by its name.
			loader.LoadContent(Path.Combine(AppContext.BaseDirectory, "data", "mods", "example", "content", "cardboard.json"));
			loader.FinishLoadingMod();

			var product = GameData.instance.GetAsset<ProductDefinition>("cardboard");
			Assert.NotNull(product);
			Assert.Equal("Cardboard", product.productName);
			Assert.Empty(product.tags);
			GameStart.Quit();
		}

		[Fact]
		public void ABuildingHasTheTagsOfItsFile()
		{
			GameStart.Quit();
			Assert.True(GameData.instance.GetAsset<Building>("grocer").HasTag(GameData.instance.GetAsset<BuildingTag>("shop")));
			GameStart.Quit();
		}

		[Fact]
		public void TheWaterRestrictionTakesTheSettingsOfItsFile()
		{
			GameStart.Quit();
			string file = Path.GetTempFileName();
			// The validation error's {0} takes the minimum water depth, so this file yields "2
			// deep".
			System.IO.File.WriteAllText(file, "{ \"type\": \"ProjectAutomata.CanBuildAtExRestriction\", \"object\": { \"name\": \"quay\", \"validationError\": \"{0} deep\", \"minimumWaterDepth\": 2, \"validateConnectionTiles\": false, \"validateAffectedTilesWithNoTag\": false, \"waterTag\": \"Sea\" } }");
			var loader = new GameObject("mods").AddComponent<ContentLoader>();
			loader.StartLoadingMod();
			loader.LoadContent(file);
			loader.FinishLoadingMod();
			System.IO.File.Delete(file);

			var quay = GameData.instance.GetAsset<CanBuildAtExRestriction>("quay");
			Assert.Equal("2 deep", quay.GetValidationError());
			Assert.False(quay.validateConnectionTiles || quay.validateAffectedTilesWithNoTag);
			Assert.Equal("Sea", quay.waterTag);
			GameStart.Quit();
		}
	}
}
