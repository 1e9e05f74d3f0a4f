/*
 * Supplies the entries shown in construction bar menus. The building entry reads its texts, icon
 * and price from a Building and starts building placement. The network entry reads a tier config
 * and leaves the price and the build mode to subclasses. Both concrete kinds stop running edit
 * modes in Invoke before starting their own mode.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
	public class BuildingConstructionBarMenuEntryViewModel : ConstructionBarMenuEntryViewModel {

		/// <summary>
		/// One static delegate is passed to every placement started from any building entry. Each
		/// completed building therefore reaches the static built event, whichever entry started it.
		/// </summary>
		private static Action<Building> _onBuiltAction = OnBuilt;
		public static event Action<Building> built;

		public BuildingConstructionBarMenuEntryViewModel(Building building) {
			this.building = building;
		}

		public Building building {
			get;
		}

		public override Sprite image {
			get { return this.building.constructionBarIcon; }
		}

		public override string name {
			get { return this.building.buildingName; }
		}

		public override string description {
			get { return this.building.description; }
		}

		public override string cost {
			get { return Currency.ToString(this.building.GetLocalPlayerCost(), CurrencyFormat.AUTO); }
		}

		public override bool isActive {
			// Highlighted only while building placement mode is running with this entry's building
			// as its prefab.
			get { return BuildBuildingMode.instance.enabled && BuildBuildingMode.instance.currentPrefab == this.building; }
		}

		public override bool isLocked {
			// Without a local player nothing is reported locked; otherwise the entry is locked
			// while the player's tech tree has not unlocked the building.
			get { return Player.localPlayer && !Player.localPlayer.techTree.IsBuildingUnlocked(this.building); }
		}

		public override void Invoke() {
			EditMode.StopEditModes();
			// The entry's building goes to placement mode along with the shared callback, and a
			// selection event then announces the choice.
			BuildBuildingMode.instance.PrepareAndStart(this.building, builtCallback: _onBuiltAction);

			ManagerBehaviour<EventDispatcher>.instance
				.DispatchEvent(new Events.ConstructionBarBuildingSelectEvent(this.building));
		}

		private static void OnBuilt(Building building) {
			built?.Invoke(building);
		}
	}

	public abstract class ConnectivityNetworkConstructionBarMenuEntryViewModel : ConstructionBarMenuEntryViewModel {
		protected ConnectivityNetworkConstructionBarMenuEntryViewModel(ConnectivityNetworkUiConfig network, ConnectivityNetworkUiConfig.TierConfig tier) {
			this.network = network;
			this.tier = tier;
		}
		public ConnectivityNetworkUiConfig network {
			get;
		}
		public ConnectivityNetworkUiConfig.TierConfig tier {
			get;
		}

		public override Sprite image {
			get { return tier.uiTileImage; }
		}
		public override Sprite lockedImage {
			// Without a dedicated locked tile image, the normal image is reused and flagged for
			// desaturation. A dedicated locked image is shown with desaturation off.
			get { return tier.lockedUiTileImage == null ? image : tier.lockedUiTileImage; }
		}
		public override bool desaturateLockedImage {
			get { return tier.lockedUiTileImage == null; }
		}

		public override string name {
			get { return tier.displayName; }
		}
		public override string description {
			get { return tier.description; }
		}

		public override string cost {
			get { return Currency.ToString(GetCost(), CurrencyFormat.AUTO); }
		}

		/// <summary>
		/// Subclasses supply the price shown in cost and the mode that Invoke starts.
		/// </summary>
		protected abstract int GetCost();
		protected abstract void StartBuildMode();

		public override void Invoke() {
			EditMode.StopEditModes();
			StartBuildMode();
		}
	}

    public abstract class ConstructionBarMenuEntryViewModel : IConstructionBarMenuEntry {
        /// <summary>
        /// These defaults apply to entries that override nothing: no image, empty texts, active and
        /// unlocked. lockedImage follows image, so an override of image carries over to it.
        /// </summary>
        public virtual UnityEngine.Sprite image => null;

        public virtual UnityEngine.Sprite lockedImage => image;

        public virtual bool desaturateLockedImage => true;

        public virtual string name => string.Empty;

        public virtual string description => string.Empty;

        public virtual string cost => string.Empty;

        public virtual bool isActive => true;

        public virtual bool isLocked => false;


        public abstract void Invoke();
    }
}
