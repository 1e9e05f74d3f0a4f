/*
 * Rail vehicle that shows its cargo as wagons. After each put or pull on its storage, the wagon
 * count becomes the stored amount of that product times wagonsPerProduct, rounded down. Wagons are
 * attached as children of the train. Removed wagons are deactivated and kept on a stack for reuse.
 * The count is saved and applied again after loading.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class TrainVehicle : Vehicle
	{
		public Transform anchor;
		public TrainWagon wagonPrefab;
		public float wagonsPerProduct = 1.0f;

		/// <summary>
		/// Holds deactivated wagons that are reused before a new one is instantiated.
		/// </summary>
		private readonly Stack<TrainWagon> unusedWagons = new Stack<TrainWagon>();

		[Header("Debug")]
		[SerializeField]
		private List<TrainWagon> _wagons;

		[SerializeField]
		[SavegameSerialized]
		private int wagonCount;

		[SerializeField]
		private float _anchorToCenterDistance;

		public ReadOnlyList<TrainWagon> wagons => new ReadOnlyList<TrainWagon>(_wagons);
		public float anchorToCenterDistance => _anchorToCenterDistance;

		public void AddWagon()
		{
			var wagon = unusedWagons.Count > 0 ? unusedWagons.Pop() : TrainWagon.Create(wagonPrefab);
			wagon.transform.parent = transform;
			wagon.transform.localPosition = Vector3.zero;
			wagon.transform.localRotation = Quaternion.identity;
			wagon.gameObject.SetActive(true);
			_wagons.Add(wagon);
		}

		public void RemoveWagon(TrainWagon wagon)
		{
			_wagons.Remove(wagon);
			unusedWagons.Push(wagon);
			wagon.gameObject.SetActive(false);
		}

		public void SetWagonCount(int count)
		{
			if (_wagons.Count == count)
			{
				return;
			}
			// Removal takes from the front of the list, while additions append at the end.
			if (_wagons.Count > count)
			{
				while (_wagons.Count != count)
				{
					RemoveWagon(_wagons.First());
				}
			}
			else
			{
				while (_wagons.Count != count)
				{
					AddWagon();
				}
			}
			wagonCount = count;
		}

		public override void Awake()
		{
			base.Awake();
			_wagons = new List<TrainWagon>();
			networkName = "Rail";
			// Only the horizontal distance counts, because the y coordinates are dropped.
			_anchorToCenterDistance = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(anchor.position.x, anchor.position.z));
			productStorage.onPut += OnStorageChanged;
			productStorage.onPull += OnStorageChanged;
		}

		private void OnStorageChanged(ProductDefinition definition, int amount, IActor deliverer)
		{
			// Example: 7 units at 0.5 wagons per product give FloorToInt(3.5) = 3 wagons. Only the
			// changed product's count is used.
			SetWagonCount(Mathf.FloorToInt(productStorage.Count(definition) * wagonsPerProduct));
		}

		public override void OnSavegameDeserialize()
		{
			base.OnSavegameDeserialize();
			// Rebuilds the wagons for the saved count, because the wagon list itself is not saved.
			SetWagonCount(wagonCount);
		}
	}
}
