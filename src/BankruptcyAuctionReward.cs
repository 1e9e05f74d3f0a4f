/*
 * An asset reward that also kills the bankrupt auctioner. Whether a winner claims it or it is
 * reset, the base transfer of buildings and permits runs first and then the auctioner is killed.
 * The auctioner is saved, so this still holds after a load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class BankruptcyAuctionReward : AssetsAuctionReward
    {
        [SavegameSerialized] private IActor _auctioner;
        
        /// <summary>
        /// This constructor is used for savegame loading; _auctioner is filled from the save.
        /// </summary>
        public BankruptcyAuctionReward()
        {
        }

        public BankruptcyAuctionReward(IActor auctioner, List<Building> buildings, List<Region> regions, PermitType permitType) : base(buildings, regions, permitType)
        {
            _auctioner = auctioner;
        }

        public override void ClaimReward(IActor actor)
        {
            base.ClaimReward(actor);
            BankruptAuctioner();
        }

        public override void ResetReward()
        {
            base.ResetReward();
            BankruptAuctioner();
        }

        private void BankruptAuctioner()
        {
            _auctioner.Kill();
        }
    }
}
