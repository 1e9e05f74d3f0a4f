using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata;

/// <summary>
/// Rotates dispatching between manual destination slots so that no single slot starves the others.
/// </summary>
[SavegameSpecialSerialized(SavegameHandling.Serialize, typeof(ManualDestinationScheduler))]
public class ManualDestinationScheduler
{
	[SavegameSerialized]
	private ManualDestinationManager _destinationManager;

	[SavegameSerialized]
	private int _lastDispatchedSlotIndex = -1;

	[SavegameSerialized]
	private ProductToIndex _productToSlotIndex = new ProductToIndex();

	public ManualDestinationScheduler(ManualDestinationManager destinationManager)
	{
		_destinationManager = destinationManager;
	}

	public ManualDestinationScheduler()
	{
	}

	private List<ManualDestinationSlot> slots => _destinationManager.slots;

	/// <summary>
	/// Tries to find a slot with a shipment to be dispatched.
	/// Handles rotating the search position between slots.
	/// </summary>
	public bool TryGetNextSlot(out ManualDestinationSlot nextSlot)
	{
		nextSlot = null;
		if (WaitingOnAnyRequestForLastDispatchedSlot())
		{
			return false;
		}
		for (int i = 0; i < slots.Count; i++)
		{
			// Starts one past the last dispatched slot and wraps around. With 4 slots and last
			// index 2, it checks 3, 0, 1, 2.
			int slotIndex = (_lastDispatchedSlotIndex + 1 + i) % slots.Count;
			ManualDestinationSlot manualDestinationSlot = slots[slotIndex];
			// Skips slots that have nothing to send right now, so a slot with an empty source
			// never blocks the rotation.
			if (!manualDestinationSlot.hasValidDestinationAndProduct || manualDestinationSlot.paused || _destinationManager.storage.Count(manualDestinationSlot.product) == 0)
			{
				continue;
			}
			// The slot that is returned can differ from the one examined, because each product
			// keeps its own rotation cursor.
			if (TryGetNextSlotForProduct(manualDestinationSlot.product, out nextSlot))
			{
				return true;
			}
		}
		// A full pass without a candidate resets the rotation, so the next search starts at slot
		// 0.
		_lastDispatchedSlotIndex = -1;
		return false;
	}

	/// <summary>
	/// Tries to find the next slot for the given product. This is not necessarily the very next slot
	/// in the list, because get only returns unpaused slots with matching product.
	/// </summary>
	private bool TryGetNextSlotForProduct(ProductDefinition product, out ManualDestinationSlot nextSlot)
	{
		nextSlot = null;
		// A product with no stored cursor starts at -1, so its first search begins at slot 0.
		if (!_productToSlotIndex.TryGetValue(product, out var slotIndex))
		{
			slotIndex = -1;
		}
		for (int i = 0; i < slots.Count; i++)
		{
			slotIndex = (slotIndex + 1) % slots.Count;
			nextSlot = slots[slotIndex];
			// Matches on product, destination and pause state only. Stock was already checked by
			// the caller for this product.
			if (!(nextSlot.product != product) && (bool)nextSlot.destination && !nextSlot.paused)
			{
				// Both cursors advance together, so the next call starts after this slot and waits
				// on its requests.
				_productToSlotIndex[nextSlot.product] = slotIndex;
				_lastDispatchedSlotIndex = slotIndex;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Everytime we request a path to a new destination we pause till we received a response.
	/// This prevents kicking off several requests for the same destination due to fact we dispatch
	/// vehicles for only one layout every update.
	/// </summary>
	private bool WaitingOnAnyRequestForLastDispatchedSlot()
	{
		// Guards against the slot list shrinking after the index was stored.
		if (_lastDispatchedSlotIndex < 0 || _lastDispatchedSlotIndex >= slots.Count)
		{
			return false;
		}
		ManualDestinationSlot manualDestinationSlot = slots[_lastDispatchedSlotIndex];
		foreach (TransportRequestHandle activeRequest in manualDestinationSlot.activeRequests)
		{
			BuildingTransportManager transportForSlot = _destinationManager.GetTransportForSlot(manualDestinationSlot);
			if (!transportForSlot.DidRequestHandlingStart(activeRequest))
			{
				return true;
			}
		}
		return false;
	}

	[SavegameSpecialSerialized(SavegameHandling.Serialize, typeof(ProductToIndex))]
	public class ProductToIndex : SavegameDictionary<ProductDefinition, int>
	{
		protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<ProductDefinition, int> kvp)
		{
			// Products are written by asset name, so renaming a product asset breaks the mapping
			// in older saves.
			writer.Write(((UnityEngine.Object)(object)kvp.Key).name);
			writer.Write(kvp.Value);
		}

		protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<ProductDefinition, int> kvp)
		{
			bool found = GameData.instance.TryGetAsset(reader, out ProductDefinition product);
			kvp = new KeyValuePair<ProductDefinition, int>(product, reader.ReadInt32());
			return found;
		}
	}
}
