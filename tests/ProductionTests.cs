/*
 * A factory test run on bare objects with no game loaded. A manager object, an owner actor and two
 * products made at run time serve a building assembled from components, whose recipe turns two of
 * the first product into one of the second. After ten frames the test checks the storage counts,
 * the produced total and that no reservation is left, then destroys everything it made.
 */
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class ProductionTests
	{
		public class Owner : Actor
		{
		}

		/// <summary>
		/// The instance id is copied from Unity's own id, which differs for each created object, so
		/// a and b get different ids.
		/// </summary>
		static ProductDefinition Define(string name)
		{
			var p = ScriptableObject.CreateInstance<ProductDefinition>();
			p.productName = p.name = name;
			p.instanceId = p.GetInstanceID();
			return p;
		}

		// A building as a prefab (fields set before Awake), then placed by Instantiate.
		static GameObject Place(params System.Type[] parts)
		{
			var prefab = EngineLoop.NewPrefab("building");
			prefab.AddComponent<Building>();
			prefab.AddComponent<ProductSpecificProductStorage>().slots = 10;
			foreach (var t in parts) prefab.AddComponent(t);
			return Object.Instantiate(prefab);
		}

		[Fact]
		public void FactoryTakesIngredientsAndStoresItsProduct()
		{
			var world = new GameObject("managers");
			world.AddComponent<StorageReservationManager>();
			// At one second per game day, the recipe's 0.05 days last about 0.05 seconds.
			world.AddComponent<TimeManager>().secondsPerDay = 1f;
			var owner = new GameObject("owner");
			owner.AddComponent<DummyActorModifiers>();
			owner.AddComponent<Owner>();
			ProductDefinition a = Define("a"), b = Define("b");
			var recipe = ScriptableObject.CreateInstance<Recipe>();
			recipe.ingredients = new ProductList(new[] { Product.Create(a, 2) });
			recipe.result = new ProductList(new[] { Product.Create(b, 1) });
			recipe.gameDays = 0.05f;

			var go = Place(typeof(Factory));
			var factory = go.GetComponent<Factory>();
			var storage = go.GetComponent<ProductSpecificProductStorage>();
			factory.building.buildingOwner = owner.GetComponent<Owner>();
			factory.productionSpeed = 1f;
			factory.currentRecipe = recipe;
			storage.Put(a, 2);
			factory.building.SetStateFlag(BuildingStateFlags.CanWork, true);
			EngineLoop.RunFrames(10);

			Assert.Equal(0, storage.Count(a));
			Assert.Equal(1, storage.Count(b));
			Assert.Equal(1, factory.totalProduced);
			Assert.Empty(factory.openReservations);
			Assert.Empty(world.GetComponent<StorageReservationManager>()._entities);
			Object.Destroy(go);
			Object.Destroy(owner);
			Object.Destroy(world);
			// Unity carries out Destroy at the end of the frame, so one more frame is run.
			EngineLoop.RunFrame();
		}
	}
}
