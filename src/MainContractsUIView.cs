/*
 * Keeps the local player's contracts in two lists for a main UI panel: regular contracts and
 * advancement contracts. Start waits for the settlement manager's initial build. Only then does
 * SettlementsInitialized subscribe to contract acceptance and advancement updates and load the
 * contracts that already exist. Advancement contracts are refreshed per settlement by removing
 * that settlement's entries and re-adding its active contracts. Regular contracts are pruned every
 * frame.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;



namespace ProjectAutomata {
	public class MainContractsUIView : MonoBehaviour {

		[Serializable]
		public class SettlementAdvancement {
			// ReSharper disable once NotAccessedField.Global
			public string settlementName;

			// ReSharper disable once NotAccessedField.Global
			public TownCenter townCenter;

			public void OpenBuildingPanelOnClick() {
				townCenter.OpenBuildingPanelAdvancementTab();
			}
		}

		public List<ContractUIView> regularContracts = new List<ContractUIView>();
		public List<ContractUIView> advancementContracts = new List<ContractUIView>();
		public List<SettlementAdvancement> advancingSettlements = new List<SettlementAdvancement>();

		[Header("Localized Text")]
		[TextArea]
		public string offerText = "Offer: deliver {0} to {1}";
		[TextArea]
		public string progressText = "{0}/{1} delivered";

		private void SettlementsInitialized(bool isFromSave) {
			// AddContract drops any contract not accepted by the local player, so acceptance
			// events from other actors add nothing.
			Player.localPlayer.contracts.contractAccepted += AddContract;

			foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements) {
				settlement.advancement.onAdvancementUpdated += AdvancementUpdated;

				if (settlement.contracts.hasContract) {
					DeliveryContract contract = settlement.contracts.currentContract;
					AddContract(contract);
				}

				UpdateAdvancementContracts(settlement.advancement);
			}
		}

		private void AdvancementUpdated(ProjectAutomata.SettlementAdvancement advancement) {
			UpdateAdvancementContracts(advancement);
		}

		private void UpdateAdvancementContracts(ProjectAutomata.SettlementAdvancement advancement) {
			// Removing a settlement's entries before re-adding them keeps exactly one set per
			// settlement. For example, a settlement with two active contracts still has two
			// entries after being refreshed twice.
			advancingSettlements.RemoveAll(sa => sa.settlementName == advancement.settlement.settlementName);
			advancementContracts.RemoveAll(c => c.baseContract.issuer.Equals(advancement.settlement));

			foreach (var contract in advancement.contracts) {
				if (contract.active)
					AddContract(contract);
			}
		}

		private void ContractAccepted(Contract contract) {
			AddContract(contract);
		}

		private void AddContract(Contract contract) {
			if (contract.acceptedActor != Player.localPlayer)
				return;
			// Each UI entry receives the localized progress and offer templates declared above.
			var contractUI = new MainUIContractUIView(progressText, offerText, contract);
			if (contract is AdvancementContract)
				advancementContracts.Add(contractUI);
			else
				regularContracts.Add(contractUI);
		}

		private void Start() {
			ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted += SettlementsInitialized;
		}

		private void OnDestroy() {
			// Skips unsubscribing when the settlement manager no longer exists.
			if ((bool) ManagerBehaviour<SettlementManager>.instance) {
				ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted -= SettlementsInitialized;
			}
		}

		private void Update() {
			// Each frame this drops expired entries and active entries now held by another actor.
			// Advancement entries are pruned only through UpdateAdvancementContracts.
			regularContracts.RemoveAll(c => c.expired || (c.active && !Player.localPlayer.Equals(c.baseContract.acceptedActor)));
		}
	}
}
