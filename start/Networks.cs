using System.Collections.Generic;
using ProjectAutomata;
using TMPro;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The game scene's network and terraforming parts: the modes that lay roads and rails from tile to tile and raise, lower and
	/// flatten the ground, the tooltip that they write their cost or their reason into (object `Tooltip`), and the entries that start
	/// them, one a network tier (`Road`, `Rail`) and one a terraforming action (`Raise or Lower`, `Flatten`), made as the construction bar
	/// makes its menu entries, from the content.
	/// </summary>
	public static class Networks
	{
		static readonly List<TerraformingAction> actions = new List<TerraformingAction>();

		/// <summary>The terraforming actions, an asset kind without a content model.</summary>
		public static void Register()
		{
			actions.Add(Asset<TerraformingAction>("raiselower", a => { a.name = "Raise or Lower"; a.type = TerraformingAction.Type.ENABLE_TERRAFORMING_MODE; a.mode = TerraformingMode.OFFSET; }));
			actions.Add(Asset<TerraformingAction>("flatten", a => { a.name = "Flatten"; a.type = TerraformingAction.Type.ENABLE_TERRAFORMING_MODE; a.mode = TerraformingMode.FLATTEN; a.uiOrder = 1; }));
			foreach (TerraformingAction action in actions)
				GameData.instance.RegisterObject(action);
		}

		public static void Setup(GameObject ui)
		{
			Object.FindObjectOfType<LocalizedTextTable>(true).placingPath = "Placing path ({0} tiles, {1})";
			MoneyManager money = Object.FindObjectOfType<MoneyManager>(true);
			money.buildingConstructionCategory = money.infrastructureConstructionCategory = GameData.instance.GetAsset<MoneyBillCategory>("construction");

			// The sounds of laying networks: blank.
			AudioManager audio = Object.FindObjectOfType<AudioManager>(true);
			audio.placeDirtRoadEvent = audio.placeRoadEvent = audio.placeRailEvent = audio.placeRoadBridgeEvent = audio.placeRoadTunnelEvent = audio.placeRailBridgeEvent = audio.placeRailTunnelEvent = Asset<SimpleAudioEvent>("network", e => { });

			// The player's logistics rules from its tech tree: no tier, speed or cost unlocks, tunnels and bridges open from the start.
			TechTreeLogistics logistics = Object.FindObjectOfType<HumanPlayer>(true).gameObject.AddComponent<TechTreeLogistics>();
			logistics.networkTierUnlocks = new TechTreeLogistics.ConnectivityNetworkTierUnlock[0];
			logistics.networkSpeedUnlocks = new TechTreeLogistics.ConnectivityNetworkTierSpeedUnlock[0];
			logistics.networkCostUnlocks = new TechTreeLogistics.ConnectivityNetworkTierCostUnlock[0];
			logistics.vehicleCapacityUnlocks = new List<TechTreeLogistics.VehicleCapacityUnlock>();
			logistics.tunnelsBridgesCostUnlockMultiplier = logistics.tunnelsBridgesSpeedUnlockMultiplier = 1f;

			// The tooltip lives on a canvas of its own, which it keeps across scene loads.
			GameObject tooltipCanvas = Root("TooltipCanvas");
			tooltipCanvas.AddComponent<RectTransform>();
			tooltipCanvas.AddComponent<Canvas>();
			GameObject tooltipObject = Child("Tooltip", tooltipCanvas);
			tooltipObject.AddComponent<RectTransform>();
			tooltipObject.AddComponent<CanvasGroup>();
			SimpleTooltip tooltip = tooltipObject.AddComponent<SimpleTooltip>();
			tooltip.Text = Label("Text", tooltipObject);
			GameObject arrow = Child("Arrow", tooltipObject);
			Set(tooltip, "arrow", arrow.AddComponent<RectTransform>());
			GameObject pointer = Child("RectTransformMouseTrack", ui);
			pointer.AddComponent<RectTransform>();
			pointer.AddComponent<RectTransformMouseTrack>();

			GameObject modes = Root("BuildModes");
			BuildModeConnectivityNetwork network = Child("Network", modes).AddComponent<BuildModeConnectivityNetwork>();
			network.additionalCost = new List<BuildModeConnectivityNetwork.AdditionalCostOptions>();
			network.resourcesToFade = new List<ResourceNode>();
			network.errorColor = Color.red;
			GameObject terraformObject = Child("Terraforming", modes);
			TerraformingEditMode terraform = terraformObject.AddComponent<TerraformingEditMode>();
			terraform.confirmationPopup = terraformObject.AddComponent<ConfirmationPopup>();
			terraform.terraformingStat = Asset<Stat>("terraforming", s => { });
			terraform.notificationThreshold = double.MaxValue;

			// The entries, as the construction bar's menus make them from the network configurations and the terraforming actions.
			GameObject entries = Child("Construction", ui);
			foreach (ConnectivityNetworkUiConfig config in GameData.instance.GetAssets<ConnectivityNetworkUiConfig>(null))
				foreach (ConnectivityNetworkUiConfig.TierConfig tier in config.tiers)
					Entry(new StandardNetworkConstructionBarMenuEntryViewModel(config, tier), entries);
			foreach (TerraformingAction action in actions)
				Entry(new TerraformingActionConstructionBarMenuEntryViewModel(action), entries);

			Activate(tooltipCanvas, modes);
		}

		static void Entry(ConstructionBarMenuEntryViewModel entry, GameObject parent) => UIButton(entry.name, parent, entry.Invoke);

		static void Set(object o, string field, object value) =>
			o.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(o, value);
	}
}
