using System;
using System.Linq;

namespace ProjectAutomata
{
    /// <summary>
    /// Interface for Contracts manager.
    /// </summary>
    [SavegameEntityComponent]
    public interface IContractsAgent : IActorComponent
    {
        /// <summary>
        /// Gets the maximum number of contracts.
        /// </summary>
        int maxContracts { get; }

        /// <summary>
        /// Indicates whether the amount of contracts is less than the maximum.
        /// </summary>
        bool canAcceptContracts { get; }

        /// <summary>
        /// Gets the amount of active contract.
        /// </summary>
        ReadOnlyList<Contract> activeContracts { get; }

        /// <summary>
        /// Event called when a contract has been accepted.
        /// </summary>
        event Action<Contract> contractAccepted;

        /// <summary>
        /// Event called when a contracts has been completed.
        /// </summary>
        event Action<Contract> contractCompleted;

        /// <summary>
        /// Accepts a contract.
        /// </summary>
        /// <param name="contract">Contract to be accepted.</param>
        void AcceptContract(Contract contract);

        /// <summary>
        /// Gets a contract from a product definition.
        /// </summary>
        /// <param name="product">Product definition to match with the contract.</param>
        /// <param name="originator">Contract originator.</param>
        /// <param name="contract">The found contract. Null when there's no contract with match.</param>
        /// <returns>True if product is associated within some contract. </returns>
        bool TryGetContract(ProductDefinition product, IActor originator, out Contract contract);

        /// <summary>
        /// Checks whether a product has a contract associated.
        /// </summary>
        /// <param name="product">Product definition to be used as filter.</param>
        /// <returns>True if product is associated within some contract. </returns>
        bool HasContract(ProductDefinition product);
    }
}
