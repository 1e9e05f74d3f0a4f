/*
 * Builds a list of advancement views, one per settlement, for a building panel module. A
 * settlement is listed only while it is advancing and the local player owns a permit for its
 * region. OnEnable rebuilds the list from scratch and subscribes to every settlement's advancement
 * updates, and OnDisable unsubscribes. Between those calls, UpdateViews adds or removes one
 * settlement's view as its advancing state changes.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata {
	public class HQAdvancementUIView : BuildingPanelModuleViewModel {

		[Serializable]
		public class AdvancementUIVIew {
			private SettlementAdvancement _advancement;
			public List<ContractUIView> contractViews = new List<ContractUIView>();
			private bool _maximized = true;

			public AdvancementUIVIew(SettlementBase settlement) {
				_advancement = settlement.advancement;

				settlementName = settlement.settlementName;
				nextTierName = settlement.tier.nextTier.tierName;

				// Contract views are built once, at construction; the view does not pick up
				// contracts that the advancement gains later.
				foreach (var contract in _advancement.contracts) {
					contractViews.Add(new ContractUIView(contract));
				}
			}

			public string settlementName { get; private set; }
			public string nextTierName { get; private set; }

			public bool hasContracts {
				get { return _advancement.contracts.Count > 0; }
			}

			public bool maximized {
				get { return _maximized; }
			}

			public SettlementAdvancement advancement {
				get { return _advancement; }
			}

			public void ToggleMaximized() {
				_maximized = !_maximized;
			}
		}
		
		public List<AdvancementUIVIew> advancementViews = new List<AdvancementUIVIew>();

		public bool hasAdvancements {
			get { return advancementViews.Count > 0; }
		}

		private void OnEnable() {
			// Clearing first prevents duplicate views when the panel is enabled again.
			advancementViews.Clear();

			foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements) {
				// Every settlement is subscribed, not only the listed ones, so a settlement that
				// starts advancing later can still be added by UpdateViews.
				settlement.advancement.onAdvancementUpdated += UpdateViews;
				if (settlement.advancement.isAdvancing &&
				    ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(Player.localPlayer, settlement.region)) {
					advancementViews.Add(new AdvancementUIVIew(settlement));
				}
			}
		}

		private void OnDisable() {
			if ((bool) ManagerBehaviour<SettlementManager>.instance) {
				foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements) {
					settlement.advancement.onAdvancementUpdated -= UpdateViews;
				}
			}
		}

		private void UpdateViews(SettlementAdvancement advancement) {
			AdvancementUIVIew view = advancementViews.Find(v => v.advancement == advancement);

			// A listed settlement that stops advancing is removed. An unlisted one that starts
			// advancing is added only if the permit check passes. A listed settlement that is
			// still advancing keeps its existing view.
			if (!advancement.isAdvancing && view != null) {
				advancementViews.Remove(view);
			} else if (advancement.isAdvancing && view == null &&
			           ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(Player.localPlayer,
				           advancement.settlement.region)) {
				advancementViews.Add(new AdvancementUIVIew(advancement.settlement));
			}
		}
	}
}
