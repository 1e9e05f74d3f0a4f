using System;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// Building in the game scene: the construction bar (its commands, and the menu that a command fills with the content's buildings
	/// by category), the build, demolish, network and terraforming modes, the undo of the last placement, the pointer's tooltip and
	/// the demolish popup. The script clicks a command by its text on the bar (e.g. `click GATHERERS`) and an entry by its name.
	/// </summary>
	public static class Buildings
	{
		static readonly (string name, ConstructionBarCommandBehaviour behaviour)[] commands = {
			("Administrative", ConstructionBarCommandBehaviour.OPEN_ADMINISTRATIVE_BUILDINGS_MENU), ("Gatherers", ConstructionBarCommandBehaviour.OPEN_GATHERERS_MENU),
			("Farms", ConstructionBarCommandBehaviour.OPEN_FARMS_MENU), ("Factories", ConstructionBarCommandBehaviour.OPEN_FACTORIES_MENU),
			("Logistics", ConstructionBarCommandBehaviour.OPEN_LOGISTICS_MENU), ("Networks", ConstructionBarCommandBehaviour.OPEN_NETWORKS_MENU),
			("Terraforming", ConstructionBarCommandBehaviour.OPEN_TERRAFORMING_MENU), ("Demolish", ConstructionBarCommandBehaviour.START_DEMOLISH_MODE),
			("Undo", ConstructionBarCommandBehaviour.UNDO), ("Overpasses", ConstructionBarCommandBehaviour.OPEN_OVERPASSES_AND_TUNNELS_MENU),
			("Eyedropper", ConstructionBarCommandBehaviour.START_EYEDROPPER_MODE), ("Query", ConstructionBarCommandBehaviour.START_QUERY_TOOL),
			("Pollution", ConstructionBarCommandBehaviour.OPEN_POLLUTION_MENU) };

		/// <summary>The bar's commands and the undo key (Backspace), assets without a content model.</summary>
		public static void Register()
		{
			for (int i = 0; i < commands.Length; i++)
			{
				var (name, behaviour) = commands[i];
				GameData.instance.RegisterObject(Asset<ConstructionBarCommand>(name, c => { c.commandId = name; c.commandName = name; c.behaviour = behaviour; c.uiOrder = i; }));
			}
			BarCommands.Register();
			GameData.instance.RegisterObject(Asset<InputButton>("Undo", b => { b.displayName = "Undo"; b.keys = new[] { new Key { keyCode = KeyCode.Backspace } }; }));
		}

		public static void Setup(GameObject managers, GameObject ui)
		{
			MoneyManager money = managers.GetComponentInChildren<MoneyManager>(true);
			money.buildingConstructionCategory = money.infrastructureConstructionCategory = Data<MoneyBillCategory>("construction");
			money.buildingRefundCategory = Data<MoneyBillCategory>("refunds");
			Child("RectTransformMouseTrack", ui).AddComponent<RectTransform>().gameObject.AddComponent<RectTransformMouseTrack>();
			AudioManager audio = managers.GetComponentInChildren<AudioManager>(true);
			SimpleAudioEvent silence = Asset<SimpleAudioEvent>("silence", e => { });
			audio.defaultPlacementEvent = audio.demolishBuildingEvent = audio.rotateBuildingEvent = silence;
			// The menu's sound manager, kept over the scenes, plays the demolition sounds.
			SoundManager.Instance.clipSetBuildMode = Asset<SoundManagerClipSetBuildMode>("BuildModeClipSet", c => c.demolishRoad = c.demolishRail = c.demolishTree = c.demolishBuilding = silence);
			Child(nameof(BuildModeUndo), managers).AddComponent<BuildModeUndo>().undoButton = Data<InputButton>("Undo");

			// The pointer's tooltip: the cost of a placement, or the reason that it is refused.
			GameObject tooltip = Child("Tooltip", ui);
			tooltip.AddComponent<RectTransform>();
			tooltip.AddComponent<Canvas>();
			tooltip.AddComponent<CanvasGroup>();
			SimpleTooltip simpleTooltip = tooltip.AddComponent<SimpleTooltip>();
			simpleTooltip.Text = Label("Text", tooltip);
			GameScene.Set(simpleTooltip, "arrow", Child("Arrow", tooltip).AddComponent<RectTransform>());

			// The modes, each on its own object beside the managers.
			GameObject modes = Child("EditModes", managers);
			BuildBuildingMode build = Child(nameof(BuildBuildingMode), modes).AddComponent<BuildBuildingMode>();
			build.holoMaterial = new Material((Shader)null) { name = "Holo" };
			build.okayColor = Color.green;
			build.errorColor = Color.red;
			build.resourcesToFade = new System.Collections.Generic.List<ResourceNode>();
			Label("Text", build.ui = Child("BuildHint", ui, false)).text = "Click to build, R to rotate, Shift to build more";
			Label("Text", build.uiRotateOnly = Child("BuildHintRotate", ui, false)).text = "Click to build, R to rotate";
			Label("Text", build.uiWithModules = Child("BuildHintModules", ui, false)).text = "Click to build, then its modules";
			DemolishBuildMode demolish = Child(nameof(DemolishBuildMode), modes).AddComponent<DemolishBuildMode>();
			GameObject popup = Child("DemolishPopup", ui);
			demolish.confirmationPopup = popup.AddComponent<ConfirmationPopup>();
			popup.AddComponent<DataBindingStaticRoot>().boundObject = demolish.confirmationPopup;
			DataBindingToggleLeaf shown = Tools.Leaf<DataBindingToggleLeaf>(popup, typeof(ConfirmationPopup), nameof(ConfirmationPopup.visible));
			shown.enableDisableTarget = Child("Panel", popup, false);
			Tools.Text(shown.enableDisableTarget, "Refund", typeof(ConfirmationPopup), nameof(ConfirmationPopup.refundedAmountUiString), "Demolish for a refund of ");
			Tools.Button(shown.enableDisableTarget, "Demolish it", demolish.confirmationPopup.Confirm);
			Tools.Button(shown.enableDisableTarget, "Keep it", demolish.confirmationPopup.Cancel);
			ConfirmationPopup terraformPopup = Child("TerraformPopup", ui).AddComponent<ConfirmationPopup>();
			Child(nameof(BuildModeConnectivityNetwork), modes).AddComponent<BuildModeConnectivityNetwork>().resourcesToFade = build.resourcesToFade;
			Child(nameof(TerraformingEditMode), modes).AddComponent<TerraformingEditMode>().confirmationPopup = terraformPopup;
			BarCommands.Setup(modes, ui);

			// The bar: a button a command, and the open menu, a group a category with an entry a building.
			GameObject bar = Child("ConstructionBar", ui);
			ConstructionBarViewModel model = bar.AddComponent<ConstructionBarViewModel>();
			model.maxCommandCount = commands.Length;
			bar.AddComponent<DataBindingStaticRoot>().boundObject = model;
			ConstructionBarBuiltInBehaviours behaviours = bar.AddComponent<ConstructionBarBuiltInBehaviours>();
			behaviours.constructionBar = model;
			behaviours.administrativeCategory = Data<DataCategory>("administrative");
			behaviours.gatherersCategory = Data<DataCategory>("gatherers");
			behaviours.farmsCategory = Data<DataCategory>("farms");
			behaviours.factoriesCategory = Data<DataCategory>("factories");
			behaviours.logisticsCategory = Data<DataCategory>("logistics");
			behaviours.pollutionCategory = Data<DataCategory>("pollution");
			behaviours.hqBuilding = Data<ProjectAutomata.Building>("headquarters");
			behaviours.openAdministrativeMenuCommand = behaviours.scenarioEditorOpenMenuCommand = Data<ConstructionBarCommand>("Administrative");
			behaviours.standardNetworksMenuName = "Networks";
			behaviours.bridgesMenuName = "Bridges";
			behaviours.tunnelsMenuName = "Tunnels";
			behaviours.terraformingMenuName = "Terraforming";
			// A command that is not enabled (before the headquarters, all but its menu's) takes no click.
			GameObject command = Element("Command", typeof(ConstructionBarCommandViewModel), nameof(ConstructionBarCommandViewModel.commandName), nameof(ConstructionBarCommandViewModel.Execute));
			DataBindingToggleLeaf enabled = Tools.Leaf<DataBindingToggleLeaf>(command, typeof(ConstructionBarCommandViewModel), nameof(ConstructionBarCommandViewModel.isEnabled));
			enabled.bindType = DataBindingToggleLeaf.BindType.EnableDisableComponent;
			enabled.enableDisableComponentTarget = command.GetComponent<ClickInvoke>();
			Tools.List(bar, "Commands", typeof(ConstructionBarViewModel), nameof(ConstructionBarViewModel.commands), command);
			GameObject entry = Element("Entry", typeof(IConstructionBarMenuEntry), nameof(IConstructionBarMenuEntry.name), nameof(IConstructionBarMenuEntry.Invoke));
			Tools.Text(entry, "Cost", typeof(IConstructionBarMenuEntry), nameof(IConstructionBarMenuEntry.cost));
			GameObject group = EngineLoop.NewPrefab("Group");
			group.AddComponent<DataBindingListElement>();
			Tools.Text(group, "Name", typeof(ConstructionBarMenuEntryGroupViewModel), nameof(ConstructionBarMenuEntryGroupViewModel.name));
			Tools.List(group, "Entries", typeof(ConstructionBarMenuEntryGroupViewModel), nameof(ConstructionBarMenuEntryGroupViewModel.entries), entry);
			GameObject menu = Child("Menu", bar);
			menu.AddComponent<MenuBinding>().bar = model;
			Tools.List(menu, "Groups", typeof(ConstructionBarMenuViewModel), nameof(ConstructionBarMenuViewModel.groups), group);
		}

		// A list element named after its bound text (which it shows) that calls the method of its item when clicked.
		static GameObject Element(string name, Type type, string text, string method)
		{
			GameObject element = EngineLoop.NewPrefab(name);
			DataBindingListElement binding = element.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(element, type, text);
			Tools.Text(element, "Name", type, text);
			DataBindingInvoker invoker = element.AddComponent<DataBindingInvoker>();
			invoker.dataBinding = binding;
			invoker.method = SerializableMethodInfo.Get(type.GetMethod(method));
			element.AddComponent<ClickInvoke>().invoker = invoker;
			return element;
		}
	}

	/// <summary>Binds the construction bar's menu, for the bar's menu view below it.</summary>
	public class MenuBinding : DataBinding
	{
		public ConstructionBarViewModel bar;

		public override SerializableType targetType => SerializableType.Get(typeof(ConstructionBarMenuViewModel));
		public override string dataBindingName => "Construction bar menu";
		protected override object targetObject => bar.menu;
	}
}
