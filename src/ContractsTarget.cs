/*
 * Keeps a building's contracts and updates their counts from its storage events. Reservations
 * raise and release the reserved count, and deliveries add to the delivered count. Each event goes
 * to the first unfinished contract whose accepted actor and product match. A contract is added
 * only if its issuer owns the building, its target is this component and it is not already listed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class ContractsTarget : BuildingBehaviour, ILogisticsAcceptControl
	{
		public IActor owner
		{
			get
			{
				return base.building.buildingOwner;
			}
		}

		public void OnReservationReleased(StorageReservationHandle reservation)
		{
			Contract contract;
			if (this.TryGetContract(reservation.reserver, reservation.definition, out contract))
			{
				contract.reserved -= reservation.amount;
			}
		}

		public void OnReserved(StorageReservationHandle reservation)
		{
			Contract contract;
			if (this.TryGetContract(reservation.reserver, reservation.definition, out contract))
			{
				contract.reserved += reservation.amount;
			}
		}

		public void OnPut(ProductDefinition definition, int amount, IActor deliverer)
		{
			Contract contract;
			if (this.TryGetContract(deliverer, definition, out contract))
			{
				contract.delivered += amount;
			}
		}

		public void AddContract(Contract contract)
		{
			if (contract.issuer != base.building.buildingOwner)
			{
				Debug.LogError(string.Format("Contracts owner: {0} differs from building owner: {1}", contract.issuer.actorName, base.building.buildingOwner.actorName));
				return;
			}
			if (contract.target != this)
			{
				Debug.LogError(string.Format("Trying to add to {0} a contract for a different target: {1}", this.buildingName, contract.target.buildingName));
				return;
			}
			if (this._contracts.Contains(contract))
			{
				Debug.LogError(string.Format("Trying to add the same contract {0} twice to {1}", contract, this.buildingName));
				return;
			}
			this._contracts.Add(contract);
		}

		public void RemoveContract(Contract contract)
		{
			this._contracts.Remove(contract);
		}

		public bool TryGetContract(IActor deliverer, ProductDefinition product, out Contract contract)
		{
			contract = null;
			for (int i = 0; i < this._contracts.Count; i++)
			{
				// Completed contracts are skipped, so deliveries after completion are not counted;
				// the first match in list order wins.
				if (this._contracts[i].acceptedActor == deliverer && this._contracts[i].product == product && !this._contracts[i].completed)
				{
					contract = this._contracts[i];
					return true;
				}
			}
			return false;
		}

		public bool CanAccept(IActor actor, ProductDefinition product)
		{
			// Unlike TryGetContract, this also matches completed contracts, so a matching actor
			// and product is accepted even after the amount is met.
			foreach (Contract contract in this._contracts)
			{
				if (contract.acceptedActor == actor && contract.product == product)
				{
					return true;
				}
			}
			return false;
		}

		private void Start()
		{
			// Storage handlers are attached in Start, so no counts are updated before then.
			this.storage.onReserved += new ReservationEvent(this.OnReserved);
			this.storage.onReservationReleased += new ReservationEvent(this.OnReservationReleased);
			this.storage.onPut += new StorageEvent(this.OnPut);
		}

		private List<Contract> _contracts = new List<Contract>();
	}
}
