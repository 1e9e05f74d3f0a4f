using System.Collections.Generic;
using ProjectAutomata;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// Networks and terraforming in the game scene: what the construction bar's network and terraforming modes (start/Building.cs)
	/// read. The bar's Networks menu lists a tier a network (`Road`, `Rail`, from the content's network configurations), its
	/// Terraforming menu the terraforming actions (`Raise or Lower`, `Flatten`); the modes lay a network from tile to tile and raise,
	/// lower and flatten the ground; a terraforming above a cost asks first (the popup's `ConfirmTerraform` and `CancelTerraform`).
	/// </summary>
	public static class Networks
	{
		/// <summary>
		/// The terraforming actions, an asset kind without a content model; the headquarters grant the full permit of their region (the
		/// right to terraform there), a field that the content model leaves out.
		/// </summary>
		public static void Register()
		{
			GameData.instance.GetAsset<ProjectAutomata.Building>("headquarters").GetComponent<Headquarters>().permitGrantedWhenBuilt = GameData.instance.GetAsset<PermitType>("full");
			GameData.instance.RegisterObject(Asset<TerraformingAction>("raiselower", a => { a.name = "Raise or Lower"; a.type = TerraformingAction.Type.ENABLE_TERRAFORMING_MODE; a.mode = TerraformingMode.OFFSET; }));
			GameData.instance.RegisterObject(Asset<TerraformingAction>("flatten", a => { a.name = "Flatten"; a.type = TerraformingAction.Type.ENABLE_TERRAFORMING_MODE; a.mode = TerraformingMode.FLATTEN; a.uiOrder = 1; }));
		}

		public static void Setup(GameObject managers)
		{
			Object.FindObjectOfType<LocalizedTextTable>(true).placingPath = "Placing path ({0} tiles, {1})";
			BuildModeConnectivityNetwork network = managers.GetComponentInChildren<BuildModeConnectivityNetwork>(true);
			network.additionalCost = new List<BuildModeConnectivityNetwork.AdditionalCostOptions>();
			network.errorColor = Color.red;
			AudioManager audio = managers.GetComponentInChildren<AudioManager>(true);
			audio.placeDirtRoadEvent = audio.placeRoadEvent = audio.placeRailEvent = audio.placeRoadBridgeEvent = audio.placeRoadTunnelEvent = audio.placeRailBridgeEvent = audio.placeRailTunnelEvent = audio.defaultPlacementEvent;

			// The player's logistics rules from its tech tree: no tier, speed or cost unlocks, tunnels and bridges open from the start.
			TechTreeLogistics logistics = Object.FindObjectOfType<HumanPlayer>(true).gameObject.AddComponent<TechTreeLogistics>();
			logistics.networkTierUnlocks = new TechTreeLogistics.ConnectivityNetworkTierUnlock[0];
			logistics.networkSpeedUnlocks = new TechTreeLogistics.ConnectivityNetworkTierSpeedUnlock[0];
			logistics.networkCostUnlocks = new TechTreeLogistics.ConnectivityNetworkTierCostUnlock[0];
			logistics.vehicleCapacityUnlocks = new List<TechTreeLogistics.VehicleCapacityUnlock>();
			logistics.tunnelsBridgesCostUnlockMultiplier = logistics.tunnelsBridgesSpeedUnlockMultiplier = 1f;

			// Terraforming: its statistic, and the popup that asks before a terraforming that costs more than $10k.
			TerraformingEditMode terraform = managers.GetComponentInChildren<TerraformingEditMode>(true);
			terraform.terraformingStat = Asset<Stat>("terraforming", s => { });
			terraform.notificationThreshold = 10000;
			GameObject popup = terraform.confirmationPopup.gameObject;
			popup.AddComponent<DataBindingStaticRoot>().boundObject = terraform.confirmationPopup;
			DataBindingToggleLeaf shown = Tools.Leaf<DataBindingToggleLeaf>(popup, typeof(ConfirmationPopup), nameof(ConfirmationPopup.visible));
			shown.enableDisableTarget = Child("Panel", popup, false);
			Tools.Text(shown.enableDisableTarget, "Cost", typeof(ConfirmationPopup), nameof(ConfirmationPopup.refundedAmountUiString), "Terraform for ");
			Tools.Button(shown.enableDisableTarget, "ConfirmTerraform", terraform.confirmationPopup.Confirm);
			Tools.Button(shown.enableDisableTarget, "CancelTerraform", terraform.confirmationPopup.Cancel);
		}
	}
}
