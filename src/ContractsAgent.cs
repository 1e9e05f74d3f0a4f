/*
 * Tracks the contracts an actor has taken on and raises events when one is accepted and when one
 * finishes. AcceptContract enforces a cap and registers the contract with the actor. Update checks
 * every contract each frame; once a contract is completed, it raises the completion event, applies
 * and clears the contract, and drops it. After the settlement manager reports its initial build,
 * the list is rebuilt from the settlements' current and advancement contracts whose accepted actor
 * is this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class ContractsAgent : ActorComponent, IContractsAgent
    {
        public int maxContracts => _maxContracts;
        /// <summary>
        /// Only DeliveryContract instances count toward the cap, so other contract kinds never
        /// block acceptance.
        /// </summary>
        public bool canAcceptContracts => _activeContracts.Count(contract => contract is DeliveryContract) < _maxContracts;
        /// <summary>
        /// Wraps the live list in a new ReadOnlyList on every access.
        /// </summary>
        public ReadOnlyList<Contract> activeContracts => new ReadOnlyList<Contract>(_activeContracts);

        public event Action<Contract> contractAccepted;
        public event Action<Contract> contractCompleted;

        [SerializeField]
        [SavegameSerialized]
        protected int _maxContracts = 3;
        protected List<Contract> _activeContracts = new List<Contract>();
        
        public void AcceptContract(Contract contract)
        {
            // Duplicate contracts and a full cap are logged and ignored, not thrown.
            if (!canAcceptContracts || _activeContracts.Contains(contract))
            {
                Debug.LogError("Cannot accept more contracts or contract already accepted!");
                return;
            }
            
            // Registration happens before the contract joins the list and before subscribers are
            // notified.
            contract.RegisterContract(actor);
            _activeContracts.Add(contract);
            
            OnContractAccepted(contract);
        }

        /// <summary>
        /// Returns the first contract for this product and issuer that still has an amount left to
        /// deliver. On false, the out value is the last contract checked, or null for an empty
        /// list, so callers must go by the return value.
        /// </summary>
        public bool TryGetContract(ProductDefinition product, IActor issuer, out Contract contract)
        {
            contract = null;
            for (var i = 0; i < _activeContracts.Count; i++)
            {
                contract = _activeContracts[i];
                if (contract.product == product && contract.issuer == issuer && contract.delivered < contract.amount)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the product by reference and ignores the issuer and the delivery progress.
        /// </summary>
        public bool HasContract(ProductDefinition product)
        {
            foreach (var contract in activeContracts)
            {
                if (ReferenceEquals(contract.product, product))
                    return true;
            }
            
            return false;
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted += OnInitialBuildCompleted;
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<SettlementManager>.instance != null)
            {
                ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted -= OnInitialBuildCompleted;
            }
        }

        /// <summary>
        /// Discards the current list and rebuilds it. The rebuild runs the same way whether or not
        /// isFromSave is set.
        /// </summary>
        private void OnInitialBuildCompleted(bool isFromSave)
        {
            _activeContracts.Clear();
            
            foreach (var outpost in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                var contractsManager = outpost.contracts;
                if (contractsManager.hasContract && contractsManager.currentContract.active &&
                    contractsManager.currentContract.acceptedActor == actor)
                {
                    _activeContracts.Add((Contract) contractsManager.currentContract);
                }
                
                var advancement = outpost.advancement;
                // Skips settlements that have no advancement.
                if (advancement)
                {
                    foreach (var contract in advancement.contracts)
                    {
                        if (contract.active && contract.acceptedActor == actor)
                        {
                            _activeContracts.Add(contract);
                        }
                    }
                }
            }
        }

        protected virtual void Update()
        {
            // Walks backwards so that RemoveAt does not shift entries not yet visited. Subscribers
            // see the contract before Apply and ClearContract run.
            for (int i = _activeContracts.Count - 1; i >= 0; i--)
            {
                var contract = _activeContracts[i];
                if (!contract.completed)
                    continue;
                OnContractCompleted(contract);
                contract.Apply();
                contract.ClearContract();
                _activeContracts.RemoveAt(i);
            }
        }

        protected virtual void OnContractAccepted(Contract contract)
        {
            contractAccepted?.Invoke(contract);
        }

        protected virtual void OnContractCompleted(Contract contract)
        {
            contractCompleted?.Invoke(contract);
        }
    }
}
