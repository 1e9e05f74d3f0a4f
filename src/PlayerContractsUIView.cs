/*
 * Keeps a list of view entries for the local player's active delivery contracts. The contracts
 * agent is looked up lazily, and the lookup is retried each frame until the local player has an
 * agent. From then on, the list is rebuilt from the agent's active contracts on every frame, so an
 * entry added by the accepted-contract handler stays only until the next rebuild.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace ProjectAutomata
{
    public class PlayerContractsUIView : MonoBehaviour
    {
        private IContractsAgent _playerContracts;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ContractUIView> _contracts = new List<ContractUIView>();
        public List<ContractUIView> contracts => _contracts;

        /// <summary>
        /// This is zero until the agent has been found.
        /// </summary>
        public int maxContracts => _playerContracts?.maxContracts ?? 0;
        public int contractsCount => contracts.Count;
        public bool hasContracts => contracts.Count > 0;

        void UpdatePlayerContracts()
        {
            if (_playerContracts == null)
            {
                // Once found, the agent is kept and subscribed to only once; later calls skip this
                // block.
                _playerContracts = Player.localPlayer?.Get<IContractsAgent>();
                if (_playerContracts != null)
                {
                    _playerContracts.contractAccepted += OnPlayerAcceptedContract;
                }
            }

            if (_playerContracts != null)
            {
                contracts.Clear();
                
                for (int i = 0; i < _playerContracts.activeContracts.count; i++)
                {
                    var c = _playerContracts.activeContracts[i];
                    // Only delivery contracts are listed; other kinds of contract in the active
                    // set are skipped.
                    if (c is DeliveryContract)
                        contracts.Add(new ContractUIView(c));
                }
            }
        }

        void OnPlayerAcceptedContract(Contract contract)
        {
            // This appends at once; the next UpdatePlayerContracts call rebuilds the whole list
            // from the agent.
            contracts.Add(new ContractUIView(contract));
        }
        void OnEnable()
        {
            UpdatePlayerContracts();
        }
        void OnDisable()
        {
            if (_playerContracts != null)
            {
                _playerContracts.contractAccepted -= OnPlayerAcceptedContract;
            }
        }

        void Update()
        {
            UpdatePlayerContracts();
        }
    }
}
