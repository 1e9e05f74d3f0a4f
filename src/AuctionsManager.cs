/*
 * Runs auctions one at a time. Auctions wait in a FIFO queue while at most one is current. A
 * day-end tick starts the next auction or ends one that is over, and the threshold-reached event
 * ends an auction at once. Ending an auction either charges the highest bidder and hands over the
 * reward, or resets the reward. With the slow-game option on, a running auction drops the speed to
 * level 0, and the previous speed is restored afterwards unless the player changed speed in
 * between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UI;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class AuctionsManager : ManagerBehaviour<AuctionsManager>, ILateWorldReadyListener
    {
        /// <summary>
        /// The queue is not saved directly; it is mirrored through _savegameAuctions when saving
        /// and loading.
        /// </summary>
        Queue<Auction> _auctionQueue = new Queue<Auction>();
        [SavegameSerialized] Auction _currentAuction;
        [SavegameSerialized] List<Auction> _savegameAuctions = new List<Auction>();


        public Auction currentAuction => _currentAuction;
        public Queue<Auction> auctionQueue => _auctionQueue;

        public Action<Auction> onAuctionEnded;
        public Action<Auction> onAuctionStarted;

        /// <summary>
        /// Any speed change clears this flag, so a speed the player picks during an auction is not
        /// overwritten when the auction ends.
        /// </summary>
        bool restoreSpeedAfterAuction;
        int preAuctionSpeed;

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            ManagerBehaviour<SpeedControls>.instance.onLevelChangeEvent += OnSpeedChange;
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;

            // After a load, StartAuction is not called again, so this re-raises onAuctionStarted
            // for listeners of the restored auction.
            if (isLoadedFromSavegame && _currentAuction != null)
                onAuctionStarted?.Invoke(_currentAuction);
        }

        void OnSpeedChange(int level)
        {
            restoreSpeedAfterAuction = false;
        }

        public void EnqueueAuction(Auction auction)
        {
            _auctionQueue.Enqueue(auction);
            // An auction starts immediately only when none is running and this is the only queued
            // item. For example, if one auction is already waiting, the count becomes 2 and the
            // new one waits for a day-end tick.
            if (_currentAuction == null && _auctionQueue.Count == 1)
                TryStartNextAuction();
        }

        public void TryStartNextAuction()
        {
            // A running auction is ended without a forced claim: if it is not over, its reward is
            // reset.
            if (_currentAuction != null)
                EndCurrentAuction(false);

            if (_auctionQueue.Count > 0)
            {
                _currentAuction = _auctionQueue.Dequeue();
                _currentAuction.StartAuction(ManagerBehaviour<TimeManager>.instance.today);
                // This subscribes the parameterless overload, so reaching the threshold ends the
                // auction with the reward claimed.
                _currentAuction.onThresholdReached += EndCurrentAuction;

                preAuctionSpeed = ManagerBehaviour<SpeedControls>.instance.level;
                // The speed is lowered only when the level is above -1 and the option is on. The
                // previous level is recorded in every case.
                if (ManagerBehaviour<SpeedControls>.instance.level > -1 && GameOptions.slowGameOnAuctions)
                {
                    ManagerBehaviour<SpeedControls>.instance.SetLevel(0);
                    // The flag is set after SetLevel, so a speed-change event raised synchronously
                    // by SetLevel cannot clear it.
                    restoreSpeedAfterAuction = true;
                }

                onAuctionStarted?.Invoke(_currentAuction);
            }
        }

        public void EndCurrentAuction(bool claimReward)
        {
            if (_currentAuction == null)
            {
                return;
            }

            Debug.Log("Ending current auction");

            // The reward is handed out only if the auction is over or a claim is forced; otherwise
            // it is reset.
            if (_currentAuction.isOver || claimReward)
            {
                if (_currentAuction.bids.count > 0)
                {
                    IActor bidder = _currentAuction.highestBid.bidder;
                    if (bidder != null)
                    {
                        // Payment comes before ClaimReward, so the bid controller charges the
                        // bidder before the reward changes hands.
                        _currentAuction.bidController.Pay(_currentAuction.highestBid, _currentAuction.reward, _currentAuction.auctioner);
                        _currentAuction.reward.ClaimReward(bidder);

                        ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new AuctionWonEvent { actor = bidder, auction = currentAuction });

                        if (bidder == Player.localPlayer)
                            TopNotificationsBar.CreateAuctionNotification(currentAuction);
                    }
                    else
                    {
                        // When the winner no longer exists, nobody pays and the reward is neither
                        // claimed nor reset.
                        Debug.Log("Current auction was won by an actor that doesn't exist anymore.");
                    }
                }
                else
                {
                    _currentAuction.reward.ResetReward();
                }
            }
            else
                _currentAuction.reward.ResetReward();

            // Listeners are notified while _currentAuction is still set, before the threshold
            // handler is removed.
            onAuctionEnded?.Invoke(_currentAuction);

            _currentAuction.onThresholdReached -= EndCurrentAuction;
            _currentAuction = null;

            if (restoreSpeedAfterAuction && GameOptions.slowGameOnAuctions)
                ManagerBehaviour<SpeedControls>.instance.SetLevel(preAuctionSpeed);
        }

        public void EndCurrentAuction()
        {
            EndCurrentAuction(true);
        }

        /// <summary>
        /// Checks the current auction first and then each queued auction, in queue order.
        /// </summary>
        public bool HasPermitAuction(Region region, PermitType permitType)
        {
            if (currentAuction != null && HasPermitReward(region, permitType, currentAuction))
                return true;

            foreach (var auction in auctionQueue)
            {
                if (HasPermitReward(region, permitType, auction))
                    return true;
            }

            return false;
        }

        bool HasPermitReward(Region region, PermitType permitType, Auction auction)
        {
            // BankruptcyAuctionReward derives from AssetsAuctionReward, so bankruptcy auctions
            // match here too.
            if (auction.reward is AssetsAuctionReward permitReward)
            {
                return permitReward.permitType == permitType &&
                       permitReward.regions.Contains(region);
            }

            if (auction.reward is PrAndMarketingAuctionReward prReward)
            {
                // A PR reward counts only if the auctioner is a Settlement in that region and at
                // least one effect grants this permit. Any other reward type yields false.
                return (auction.auctioner as Settlement)?.region == region &&
                       prReward.rewardEvent.effects.Any(effect => (effect.type as GrantPermitPrAndMarketingEventEffectType)?.permit == permitType);
            }

            return false;
        }

        void OnDayEnd(GameDate gd)
        {
            // When idle, this starts the next queued auction. When the current one is over, it
            // ends it with a claim. A running auction that is not over is left alone.
            if (_currentAuction == null)
                TryStartNextAuction();
            else if (_currentAuction.isOver)
                EndCurrentAuction(true);
        }


        public override void OnDestroy()
        {
            base.OnDestroy();

            if (ManagerBehaviour<TimeManager>.instance)
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;

            if (ManagerBehaviour<SpeedControls>.instance)
                ManagerBehaviour<SpeedControls>.instance.onLevelChangeEvent -= OnSpeedChange;
        }

        public virtual void OnSavegameSerialize()
        {
            // The queue is copied into a list before saving; AfterSavegameLoad rebuilds it in the
            // same order.
            _savegameAuctions = new List<Auction>(_auctionQueue);
        }

        public virtual void AfterSavegameLoad()
        {
            _auctionQueue = new Queue<Auction>(_savegameAuctions);
        }

    }
}
