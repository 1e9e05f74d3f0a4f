/*
 * Schedules PR and marketing auctions. Each day end it either counts down a cooldown or rolls a
 * daily chance that grows after every failed roll. On success it picks a valid auction definition
 * and a free settlement matching the definition's filter, rolls the reward event and enqueues an
 * auction. Only a successful enqueue resets cooldown and chance, so a failed creation is retried
 * the next day. OnWorldBecameReady loads the definitions and subscribes to day ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class PrAndMarketingManager : ManagerBehaviour<PrAndMarketingManager>, IWorldReadyListener
	{
		/// <summary>
		/// Cooldown in days before the first auction of a new game. It is not applied when loading
		/// a save.
		/// </summary>
		public int initialDelay = 90;
		public int minIntervalBetweenEvents = 90;
		[Range(0f, 1f)]
		public float dailyChance = 0.02f;
		[Range(0f, 1f)]
		public float dailyChanceIncrease = 0.015f;

		[SavegameSerialized]
		private int _cooldown;
		[SavegameSerialized]
		private float _currentDailyChance;

		private List<PrAndMarketingAuctionDefinition> _auctions = new List<PrAndMarketingAuctionDefinition>();

		[ContextMenu("Force Event")]
		public void ForceEvent()
		{
			// Picks a random definition the same way a daily trigger does, and resets cooldown and
			// chance on success.
			this.StartAuction(null);
		}

		[ContextMenu("Force Event", true)]
		public bool ValidateForceEvent()
		{
			return Application.isPlaying;
		}

		private void Tick()
		{
			// While the cooldown is positive, ShouldStartAuction returns at once, so the cooldown
			// counts down without rolling or raising the chance.
			if (!this.ShouldStartAuction())
			{
				if (this._cooldown > 0)
				{
					this._cooldown--;
				}
				return;
			}
			this.StartAuction(null);
		}

		/// <summary>
		/// The check order matters. No roll happens and the chance does not grow during cooldown or
		/// while any PR and marketing auction is current or queued.
		/// </summary>
		private bool ShouldStartAuction()
		{
			if (this._cooldown > 0)
			{
				return false;
			}
			if (this.IsAnyPrAndMarketingAuctionEnqueued())
			{
				return false;
			}
			// Random.value lies in [0, 1], so a chance of 0 never succeeds.
			if (UnityEngine.Random.value < this._currentDailyChance)
			{
				return true;
			}
			this._currentDailyChance = Mathf.Clamp01(this._currentDailyChance + this.dailyChanceIncrease);
			return false;
		}

		private bool IsAnyPrAndMarketingAuctionEnqueued()
		{
			AuctionsManager instance = ManagerBehaviour<AuctionsManager>.instance;
			Auction currentAuction = instance.currentAuction;
			if (currentAuction != null && this.IsPrAndMarketingAuction(currentAuction))
			{
				return true;
			}
			foreach (Auction auction in instance.auctionQueue)
			{
				if (this.IsPrAndMarketingAuction(auction))
				{
					return true;
				}
			}
			return false;
		}

		private bool IsPrAndMarketingAuction(Auction auction)
		{
			return auction.definition is PrAndMarketingAuctionDefinition;
		}

		/// <summary>
		/// Cooldown and chance reset only when an auction was actually enqueued.
		/// </summary>
		public void StartAuction(PrAndMarketingAuctionDefinition auctionDefinition = null)
		{
			if (this.CreateAndEnqueueAuction(auctionDefinition))
			{
				this._cooldown = this.minIntervalBetweenEvents;
				this._currentDailyChance = this.dailyChance;
			}
		}

		/// <summary>
		/// Order of steps: definition, then settlement, then the event is randomized against that
		/// settlement. The starting bid comes from the event's extra info or the definition's
		/// default. Building the description here resolves and caches target names when the auction
		/// is enqueued.
		/// </summary>
		private bool CreateAndEnqueueAuction(PrAndMarketingAuctionDefinition auctionDefinition = null)
		{
			if (auctionDefinition == null)
			{
				// GetRandomAuction returns null when no definition validates: no auction then.
				auctionDefinition = this.GetRandomAuction();
				if (auctionDefinition == null) return false;
			}
			SettlementBase randomSettlement = this.GetRandomSettlement(auctionDefinition.filter);
			if (randomSettlement == null)
			{
				return false;
			}
			PrAndMarketingEvent rewardEvent = new PrAndMarketingEvent(auctionDefinition.rewardEvent);
			rewardEvent.Randomize(randomSettlement);
			PrAndMarketingAuctionReward reward = new PrAndMarketingAuctionReward(randomSettlement, rewardEvent);
			float startingBid;
			if (!auctionDefinition.TryGetStartingBidOverride(randomSettlement, out startingBid))
			{
				startingBid = auctionDefinition.startingBid;
			}
			Auction auction = new Auction(auctionDefinition, auctionDefinition.duration, startingBid, auctionDefinition.bidController, reward, randomSettlement);
			auction.SetDescription(reward.rewardEvent.GetFormattedDescription(randomSettlement));
			ManagerBehaviour<AuctionsManager>.instance.EnqueueAuction(auction);
			return true;
		}

		private PrAndMarketingAuctionDefinition GetRandomAuction()
		{
			// Works on a pooled copy, so removing invalid definitions leaves the loaded list
			// intact.
			List<PrAndMarketingAuctionDefinition> list = ListPool<PrAndMarketingAuctionDefinition>.Get(this._auctions);
			for (int i = list.Count - 1; i >= 0; i--)
			{
				PrAndMarketingAuctionDefinition prAndMarketingAuctionDefinition = list[i];
				if (!prAndMarketingAuctionDefinition.Validate())
				{
					list.RemoveAt(i);
				}
			}
			PrAndMarketingAuctionDefinition result = null;
			if (list.Count > 0)
			{
				result = Utils.RandomItem<PrAndMarketingAuctionDefinition>(list, false);
			}
			ListPool<PrAndMarketingAuctionDefinition>.Return(list);
			return result;
		}

		private SettlementBase GetRandomSettlement(PrAndMarketingEventFilter filter)
		{
			// Works on a pooled copy of all settlements. It drops those without an event source or
			// with a stored event, then applies the filter. NONE keeps the rest.
			List<SettlementBase> list = ListPool<SettlementBase>.Get(ManagerBehaviour<SettlementManager>.instance.settlements);
			for (int i = list.Count - 1; i >= 0; i--)
			{
				SettlementBase settlementBase = list[i];
				PrAndMarketingEventSource component = settlementBase.GetComponent<PrAndMarketingEventSource>();
				if (component == null || component.hasEvent)
				{
					list.RemoveAt(i);
				}
				else if (filter != PrAndMarketingEventFilter.NONE)
				{
					// A taken permit counts as owned. ONLY_NON_OWNED drops those settlements, and
					// ONLY_OWNED drops the others.
					bool permitTaken = ManagerBehaviour<PermitManager>.instance.IsPermitTaken(settlementBase.region, null);
					if ((permitTaken && filter == PrAndMarketingEventFilter.ONLY_NON_OWNED) || (!permitTaken && filter == PrAndMarketingEventFilter.ONLY_OWNED))
					{
						list.RemoveAt(i);
					}
				}
			}
			SettlementBase result = null;
			if (list.Count > 0)
			{
				result = Utils.RandomItem<SettlementBase>(list, false);
			}
			ListPool<SettlementBase>.Return(list);
			return result;
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// Reloads definitions from game data each time the world becomes ready. A loaded save
			// keeps its saved cooldown.
			this._auctions.Clear();
			GameData.instance.GetAssets<PrAndMarketingAuctionDefinition>(this._auctions);
			if (!isLoadedFromSavegame)
			{
				this._cooldown = this.initialDelay;
			}
			ManagerBehaviour<TimeManager>.instance.onDayEnd += this.OnDayEnd;
		}

		public override void OnDestroy()
		{
			if (ManagerBehaviour<TimeManager>.instance != null)
			{
				ManagerBehaviour<TimeManager>.instance.onDayEnd -= this.OnDayEnd;
			}
			base.OnDestroy();
		}

		private void OnDayEnd(GameDate gd)
		{
			this.Tick();
		}
	}
}
