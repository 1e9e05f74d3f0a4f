/*
 * Drives the auction panel for the local player. Once the world is ready it subscribes to the
 * auctions manager. A started auction gets a view model, a bid listener, an instantiated custom
 * info view and a shown panel; an ended one has these torn down, the panel hidden and win or lose
 * feedback played. Bid display properties read the local player's auctions agent, and _bidDelta
 * caches the amount the next bid adds.
 */
using System;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class AuctionUIPanel : ManagerBehaviour<AuctionUIPanel>, IWorldReadyListener
    {
        private IAuctionsAgent playerAgent;

        public GameObject panel;

        private Bid _bidDelta;

        public Transform customAuctionInfo;

        public AuctionViewModel currentAuction;

        public AudioEvent playerBidAudioEvent;
        public AudioEvent aiBidAudioEvent;
        public AudioEvent auctionEndAiWinAudioEvent;
        public AudioEvent auctionEndPlayerWinAudioEvent;
        public AudioEvent auctionStartAudioEvent;

        public NotificationSpecification winAlertNotification;
        public NotificationSpecification loseAlertNotification;

        /// <summary>
        /// Ascending auctions raise bids, so the delta is shown with "+"; other bid types use "-".
        /// </summary>
        private string deltaBidSign => playerAgent.currentAuction.bidController.bidType == BidController.BidType.ASCENDING ? "+" : "-";

        public string playerBid => playerAgent.hasBid
            ? playerAgent.currentAuction?.FormatBid(playerAgent.lastBid)
            : "0";

        public string playerName => Player.localPlayer.actorName;
        public Color playerColor => Player.localPlayer.color;

        /// <summary>
        /// The leading player sees their own last bid; everyone else sees the step to the next bid,
        /// signed only once they have bid. For example, in an ascending auction with a last bid of
        /// 100 and a next bid of 150, this shows "+" and the formatted 50.
        /// </summary>
        public string bidAmount => isHighest
            ? playerAgent.currentAuction.FormatBid(playerAgent.lastBid)
            : (playerAgent.hasBid ? deltaBidSign : string.Empty) +
              playerAgent.currentAuction.FormatBid(_bidDelta);

        public bool isHighest => Player.localPlayer.Equals(playerAgent.currentAuction.highestBid?.bidder);


        public bool canBid => playerAgent.CanBid();
        public bool isHidden => !panel.activeInHierarchy;

        public bool isHiddenAndHasAuction => isHidden && currentAuction != null;

        /// <summary>
        /// Subscriptions made here are undone in OnDestroy; playerAgent stays null until this runs,
        /// and the bid properties depend on it.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            ManagerBehaviour<AuctionsManager>.instance.onAuctionStarted += AuctionStarted;
            ManagerBehaviour<AuctionsManager>.instance.onAuctionEnded += AuctionEnded;
            playerAgent = Player.localPlayer.Get<AuctionsAgent>();
        }

        public void MakeBid()
        {
            Auction currentAuction = ManagerBehaviour<AuctionsManager>.instance.currentAuction;
            // Ends up true only when the highest bid belongs to the local player; no auction, no
            // bid or a null bidder all give null, which counts as false below.
            bool? output;
            if (currentAuction == null)
            {
                output = null;
            }
            else
            {
                Bid highestBid = currentAuction.highestBid;
                if (highestBid == null)
                {
                    output = null;
                }
                else
                {
                    var bidder = highestBid.bidder;
                    output = bidder != null ? bidder.Equals(Player.localPlayer) : (bool?)null;
                }
            }

            if (output ?? false)
                return;
            if (!playerAgent.CanBid())
                return;

            // After bidding, the delta is recomputed so the display shows the next step.
            playerAgent.MakeBid();
            UpdateBidDelta();
        }

        private void AuctionEnded(Auction auction)
        {
            currentAuction = null;
            auction.onBidPlaced -= OnBidPlaced;
            // Removes every custom info view added at auction start, so the next auction starts
            // empty.
            foreach (Transform item in customAuctionInfo)
            {
                Destroy(item.gameObject);
            }
            panel.SetActive(false);
            if (auction.highestBid != null)
            {
                if (auction.highestBid.bidder == Player.localPlayer)
                {
                    SoundManager.Instance.PlayOneShot(auctionEndPlayerWinAudioEvent, null, GameOptions.soundEffectsValue, 0);
                    ManagerBehaviour<NotificationManager>.instance.AddNotification(winAlertNotification,
                        auction.reward.GetContext(), auction.definition.title);
                }
                else
                {
                    SoundManager.Instance.PlayOneShot(auctionEndAiWinAudioEvent, null, GameOptions.soundEffectsValue, 0);
                    // A loss notice goes out only if the local player placed at least one bid;
                    // otherwise only the sound plays.
                    if (auction.bids.Any(b => b.bidder == Player.localPlayer))
                        ManagerBehaviour<NotificationManager>.instance.AddNotification(loseAlertNotification,
                            auction.reward.GetContext(), auction.definition.title);
                }
            }
        }

        private void AuctionStarted(Auction auction)
        {
            currentAuction = new AuctionViewModel(auction);
            auction.onBidPlaced += OnBidPlaced;
            AuctionInfoUI component = Instantiate(auction.definition.customAuctionInfo, customAuctionInfo);
            component.Initialize(auction);
            // The delta is computed before the panel is shown, so the panel opens with a value.
            UpdateBidDelta();
            panel.SetActive(true);
            SoundManager.Instance.PlayOneShot(auctionStartAudioEvent, null, GameOptions.soundEffectsValue, 0);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // The manager may already be gone at teardown, so it is checked before unsubscribing.
            if (ManagerBehaviour<AuctionsManager>.instance)
            {
                ManagerBehaviour<AuctionsManager>.instance.onAuctionStarted -= AuctionStarted;
                ManagerBehaviour<AuctionsManager>.instance.onAuctionEnded -= AuctionEnded;
            }
        }

        /// <summary>
        /// Wraps the distance between the next required bid and the player's last bid in a Bid.
        /// Mathf.Abs keeps it positive for descending auctions: a next bid of 80 after a last bid
        /// of 100 gives 20.
        /// </summary>
        private void UpdateBidDelta()
        {
            _bidDelta = playerAgent.currentAuction.bidController.CreateBid(Player.localPlayer,
                Mathf.Abs(playerAgent.currentAuction.nextBid - playerAgent.lastBidAmount));
        }

        private void OnBidPlaced(Bid obj)
        {
            UpdateBidDelta();
            if (obj.bidder == Player.localPlayer)
            {
                SoundManager.Instance.PlayOneShot(playerBidAudioEvent, null, GameOptions.soundEffectsValue, 0);
            }
            else
            {
                SoundManager.Instance.PlayOneShot(aiBidAudioEvent, null, GameOptions.soundEffectsValue, 0);
            }
        }

        /// <summary>
        /// Reopens a hidden panel only while an auction is running; currentAuction is null between
        /// auctions.
        /// </summary>
        public void Open()
        {
            if (currentAuction == null)
            {
                return;
            }

            panel.SetActive(true);
        }
    }
}
