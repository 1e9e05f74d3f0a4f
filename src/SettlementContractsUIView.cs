/*
 * Shows the current contract of the building's settlement with its reward and penalty views, and
 * lets the local player accept or reject it. A single ContractUIView is kept and rebound as the
 * active contract changes. Acceptance goes through the local player's contracts agent.
 */
using UnityEngine;
using UnityEngine.UI;
using BehaviorDesigner.Runtime;
using UnityEngine.Events;
using TMPro;
using SVGImporter;
using System.Linq.Expressions;

namespace ProjectAutomata
{
    public class SettlementContractsUIView : BuildingPanelModuleViewModel
    {
        public SettlementBase settlement => building?.settlement;

        public bool hasContract => contracts?.currentContract?.active == true;
        public ContractResultUIView rewardUIView => currentContractView?.reward;
        public ContractResultUIView penaltyUIView => currentContractView?.penalty;
        public bool canAcceptContract => Player.localPlayer.Get<IContractsAgent>().canAcceptContracts;

        private ContractUIView _currentContractView;
        /// <summary>
        /// The contract view is created once and bound to the active contract seen, and is
        /// rebound whenever a different active contract is seen.
        /// </summary>
        public ContractUIView currentContractView
        {
            get
            {
                if(contracts == null)
                    return null;

                if(_currentContractView == null)
                {
                    _currentContractView = new ContractUIView(null);
                }

                // When no contract is active, the view keeps its last binding, so reward and
                // penalty still reflect the previous contract.
                if(hasContract && _currentContractView.contract != contracts.currentContract)
                {
                    _currentContractView.SetContract(contracts.currentContract);
                }

                return _currentContractView;
            }
        }
        
        private ISettlementContractsManager contracts => settlement?.contracts;
        
        public void AcceptContract()
        {
            var agent = Player.localPlayer.Get<IContractsAgent>();
            if(agent.canAcceptContracts)
            {
                // The settlement's AcceptContract is called only after canAcceptContracts passes,
                // and its result is handed to the agent.
                agent.AcceptContract(settlement.contracts.AcceptContract());
            }
        }

        public void RejectContract()
        {
            settlement.contracts.RejectContract();
        }
    }
}
