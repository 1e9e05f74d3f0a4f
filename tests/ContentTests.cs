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
	}
}
