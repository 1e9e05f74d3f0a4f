using System.Collections.Generic;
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

		// A trip with no road: the vehicle is placed nowhere and its drives are left out, so
		// only the job's own load, queue and unload tasks run.
		public class Trip : TransportJob<Trip>
		{
			public override void Initialize(Vehicle v)
			{
				vehicle = v;
				BuildTasks();
				tasks.RemoveAll(t => t is MovePathTask);
				foreach (var t in tasks) t.Initialize(v, this);
			}
			protected override void SetupOriginToDestinationTask(MovePathTask task) { }
			protected override void SetupDestinationToOriginTask(MovePathTask task) { }
		}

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
			EngineLoop.RunFrame();
		}

		[Fact]
		public void TransportJobCarriesFromProducerToConsumer()
		{
			var world = new GameObject("managers");
			var reservations = world.AddComponent<StorageReservationManager>();
			var a = Define("a");
			var producer = Place(typeof(BuildingLogistics), typeof(BuildingConnectionManager));
			var consumer = Place(typeof(BuildingLogistics), typeof(BuildingConnectionManager));
			// The truck stays an asset: with no road it has no mover, which a live vehicle stops on destroy.
			var vehicle = EngineLoop.NewPrefab("truck");
			vehicle.AddComponent<ProductSpecificProductStorage>().slots = 5;
			producer.GetComponent<ProductSpecificProductStorage>().Put(a, 3);

			var trip = JobPool<Trip>.GetPooled();
			var path = new List<int> { 0, 1 };
			trip.Setup(producer.GetComponent<BuildingLogistics>(), consumer.GetComponent<BuildingLogistics>(), a, 3, path, path);
			Assert.Equal(2, reservations._entities.Count);
			trip.Initialize(vehicle.AddComponent<Vehicle>());
			while (trip.Update()) { }
			trip.ReturnToPool();

			Assert.Equal(0, producer.GetComponent<ProductSpecificProductStorage>().Count(a));
			Assert.Equal(3, consumer.GetComponent<ProductSpecificProductStorage>().Count(a));
			Assert.Equal(0, vehicle.GetComponent<ProductSpecificProductStorage>().Count(a));
			Assert.Empty(reservations._entities);
			Assert.True(producer.GetComponent<ProductSpecificProductStorage>().isEmpty);
			Object.Destroy(producer);
			Object.Destroy(consumer);
			Object.Destroy(world);
			EngineLoop.RunFrame();
		}
	}
}
