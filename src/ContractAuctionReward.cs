/*
 * The reward for winning a settlement's contract. On claim, the winner accepts the contract and
 * the issuing settlement is told it was accepted. On reset, the issuer is told it was rejected.
 * Only the issuer is saved; on load, the contract is restored as that issuer's current contract.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class ContractAuctionReward : IAuctionReward
    {
        private Contract _contract;

        [SavegameSerialized] private IActor _savegameIssuer;

        public ContractAuctionReward()
        {
        }

        public ContractAuctionReward(Contract contract)
        {
            _contract = contract;
        }

        public Contract contract => _contract;

        public void ClaimReward(IActor actor)
        {
            actor.contracts.AcceptContract(_contract);
            var settlement = _contract.issuer as Settlement;
            if (settlement)
                settlement.contracts.AcceptContract();
        }

        public void ResetReward()
        {
            (_contract.issuer as SettlementBase)?.contracts.RejectContract();
        }

        public Building GetContext()
        {
            return contract.target?.building;
        }

        public void Deserialize()
        {
            // The saved issuer must be a SettlementBase whose current contract is still this
            // reward's contract.
            var manager = ((_savegameIssuer as SettlementBase)?.contracts);
            _contract = manager.currentContract;
        }

        public void Serialize()
        {
            _savegameIssuer = _contract.issuer;
        }
    }
}
