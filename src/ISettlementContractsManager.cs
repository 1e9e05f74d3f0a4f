/*
 * Delivery contracts for a settlement: a new contract is offered, optionally for a given product,
 * and announced through OnContractOffered, then accepted, completed or rejected. Initialize takes
 * whether state is loaded from a savegame.
 */
using System;

namespace ProjectAutomata
{
	public interface ISettlementContractsManager
	{
		DeliveryContract currentContract { get; }

		bool hasContract { get; }

		event Action<Contract> OnContractOffered;

		void Initialize(bool loadFromSavegame);

		DeliveryContract AcceptContract();

		void CompleteContract();

		void RejectContract();

		void OfferNewContract(ProductDefinition product = null);
	}
}
