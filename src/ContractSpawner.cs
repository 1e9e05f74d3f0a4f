/*
 * Once the world is ready, subscribes to daily ticks and to the settlement manager's initial-build
 * event. After the initial build, it hooks each settlement contracts manager's offer event. Each
 * day outside the tutorial it may ask a random settlement without a contract to offer one. Each
 * offered contract becomes an auction whose reward comes from the contract reward generator, and
 * the auction is queued with the auctions manager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ProjectAutomata
{
	public class ContractSpawner : MonoBehaviour, IWorldReadyListener
	{
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			ManagerBehaviour<TimeManager>.instance.onDayStart += new TimeManager.TimeManagerCallback(this.OnDayStart);
			ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted += new Action<bool>(this.OnInitialBuildCompleted);
		}

		private void OnDestroy()
		{
			// Unsubscribes only from managers that still exist at destruction.
			if (ManagerBehaviour<SettlementManager>.instance != null)
			{
				ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted -= new Action<bool>(this.OnInitialBuildCompleted);
				foreach (SettlementBase settlementBase in ManagerBehaviour<SettlementManager>.instance.settlements)
				{
					ISettlementContractsManager settlementContractsManager = settlementBase.contracts as ISettlementContractsManager;
					if (settlementContractsManager != null)
					{
						settlementContractsManager.OnContractOffered -= new Action<Contract>(this.OnContractOffered);
					}
				}
			}
			if (ManagerBehaviour<TimeManager>.instance != null)
			{
				ManagerBehaviour<TimeManager>.instance.onDayStart -= new TimeManager.TimeManagerCallback(this.OnDayStart);
			}
		}

		private void OnInitialBuildCompleted(bool isFromSave)
		{
			foreach (SettlementBase settlementBase in ManagerBehaviour<SettlementManager>.instance.settlements)
			{
				ISettlementContractsManager settlementContractsManager = settlementBase.contracts as ISettlementContractsManager;
				if (settlementContractsManager != null)
				{
					settlementContractsManager.OnContractOffered += new Action<Contract>(this.OnContractOffered);
				}
			}
		}

		private void OnContractOffered(Contract contract)
		{
			if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
			{
				return;
			}
			ContractRewardGenerator rewardGenerator = this.auctionDefinition.GetRewardGenerator<ContractRewardGenerator>();
			// The contract must be assigned before GenerateReward so that the reward is computed
			// for this contract.
			rewardGenerator.contract = contract;
			Auction auction = this.auctionDefinition.GenerateAuction(contract.issuer, rewardGenerator.GenerateReward());
			auction.SetDescription(contract.ToString());
			ManagerBehaviour<AuctionsManager>.instance.EnqueueAuction(auction);
		}

		private void OnDayStart(GameDate gd)
		{
			if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
			{
				return;
			}
			// _dailySpawnChance is a percentage: 25 becomes a 0.25 threshold against Random.value.
			if (UnityEngine.Random.value < 0.01f * this._dailySpawnChance)
			{
				List<SettlementBase> list = (from s in ManagerBehaviour<SettlementManager>.instance.settlements
				where !s.contracts.hasContract
				select s).ToList<SettlementBase>();
				SettlementBase settlementBase = list.RandomItem(true);
				settlementBase.contracts.OfferNewContract(null);
			}
		}

		[SerializeField]
		[Range(0f, 100f)]
		private float _dailySpawnChance;

		[GameDataObjectProperty(typeof(AuctionDefinition), null)]
		public AuctionDefinition auctionDefinition;
	}
}
