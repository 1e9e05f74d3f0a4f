using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.EventSystems;
using static Start.Scenes;
using static Start.Contracts;

namespace Start
{
	/// <summary>
	/// Warehouses and destinations chosen by hand: the parts of the content's warehouse that have no content model (the discoverer
	/// that finds its clients in range, its transport priorities, its clients' count, its modules and destination slots), the
	/// building panel's Storage tab (the products stored, each with its choice of a destination), Destinations tab (the destination
	/// slots, each with its choice of a source, and the list of destinations to pick from) and Modules tab (the modules to build), and in the game scene the warehouses' distribution, the choose-destination overlay and the line
	/// from a building to its destination.
	/// </summary>
	public static class Warehouses
	{
		/// <summary>Once a process, after the base content.</summary>
		public static void Register()
		{
			foreach (ProjectAutomata.Warehouse warehouse in GameData.instance.GetAssets<Building>().Select(b => b.GetComponent<ProjectAutomata.Warehouse>()).Where(w => w))
			{
				warehouse.gameObject.AddComponent<BuildingDiscoverer>().baseRadius = 8f;
				warehouse.gameObject.AddComponent<TransportPriorityResolver>();
				warehouse.clientsStat = Asset<Stat>("clients", s => { });
				warehouse.shopTag = Data<BuildingTag>("shop");
				// Its modules, a harbour and an airport in its range (whose upkeep adds to its own), and its destination slots, whose
				// source is one of its modules.
				warehouse.gameObject.AddComponent<Upkeep>();
				if (!warehouse.GetComponent<BuildingTransportManager>())
					warehouse.gameObject.AddComponent<BuildingTransportManager>();
				MultiModuleOwner modules = warehouse.gameObject.AddComponent<MultiModuleOwner>();
				modules.radius = 6;
				modules.prefabs = new[] { "harbour", "airport" }.Select(name => new MultiModuleOwner.ModulePrefab { prefab = Data<Building>(name), maxCount = 1 }).ToArray();
				warehouse.gameObject.AddComponent<WarehouseManualDestinationManager>().pathingError = Data<TransportErrorType>("noroute-error");
				Transport.ShowErrors(warehouse.gameObject);
				Child("NameLabel", warehouse.gameObject).AddComponent<NameLabel>();
			}

			BuildingPanelModule destinations = Module("Destinations", 2, typeof(ManualDestinationManager));
			DestinationsPanelViewModel view = destinations.gameObject.AddComponent<DestinationsPanelViewModel>();
			view.destinationSelectionUi = Child("DestinationList", destinations.gameObject).AddComponent<BuildingOverviewUI>();
			// (The list of warehouses to push to is shown only while one is chosen; it lists a warehouse client's warehouses.)
			view.warehouseSelectionUI = Child("WarehouseList", destinations.gameObject, false).AddComponent<BuildingOverviewUI>();
			view.warehousesGroup = Data<BuildingSelectionCategoryGroup>("warehouses");
			destinations.gameObject.AddComponent<DestinationContext>().view = view;
			destinations.gameObject.AddComponent<DataBindingStaticRoot>().boundObject = view;
			// Whether the building sends its goods to the warehouses in range by itself (a destination chosen by hand ends that).
			Text(destinations.gameObject, "AutoWarehouse", typeof(DestinationsPanelViewModel), nameof(DestinationsPanelViewModel.isAutoWarehouseModeActive), "to warehouses by itself: ");
			// A slot a row: its product and its destination.
			GameObject slot = EngineLoop.NewPrefab("Slot");
			slot.AddComponent<DataBindingListElement>();
			Text(Member(slot, "Product", typeof(ManualDestinationSlot), nameof(ManualDestinationSlot.product)), "Name", typeof(ProductDefinition), nameof(ProductDefinition.productName));
			Text(Member(slot, "Destination", typeof(ManualDestinationSlot), nameof(ManualDestinationSlot.destination)), "Name", typeof(BuildingLogistics), nameof(BuildingLogistics.userName), "to ");
			// A warehouse's slot chooses its source among the building itself and its modules ("Source Harbour"), as the slot's view model lists them.
			slot.AddComponent<SlotSources>();
			GameObject source = EngineLoop.NewPrefab("Source");
			source.AddComponent<DataBindingListElement>();
			Tools.Leaf<BoundName>(source, typeof(ManualSlotDepotItemViewModel), nameof(ManualSlotDepotItemViewModel.sourceName)).prefix = "Source ";
			Text(source, "Name", typeof(ManualSlotDepotItemViewModel), nameof(ManualSlotDepotItemViewModel.sourceName), "by ");
			Text(source, "Selected", typeof(ManualSlotDepotItemViewModel), nameof(ManualSlotDepotItemViewModel.selected), "selected: ");
			Text(source, "CanSelect", typeof(ManualSlotDepotItemViewModel), nameof(ManualSlotDepotItemViewModel.canSelect), "can be chosen: ");
			source.AddComponent<SourceEntry>();
			GameObject sources = Child("Sources", slot);
			sources.AddComponent<DataBindingStaticRoot>();
			List(sources, "List", typeof(ManualDestinationSlotViewModel), nameof(ManualDestinationSlotViewModel.sources), source);
			List(destinations.gameObject, "Slots", typeof(DestinationsPanelViewModel), nameof(DestinationsPanelViewModel.slots), slot);
			// While a destination is chosen: the buildings that can take the goods, one click picks one.
			DataBindingToggleLeaf popup = Tools.Leaf<DataBindingToggleLeaf>(destinations.gameObject, typeof(DestinationsPanelViewModel), nameof(DestinationsPanelViewModel.destinationSelectionPopupVisible));
			popup.enableDisableTarget = Child("DestinationChoice", destinations.gameObject, false);
			popup.enableDisableTarget.AddComponent<DataBindingStaticRoot>().boundObject = view.destinationSelectionUi;
			GameObject entry = EngineLoop.NewPrefab("Destination");
			entry.AddComponent<DataBindingListElement>();
			entry.AddComponent<DestinationEntry>();
			Text(entry, "Name", typeof(BuildingOverviewUI.BuildingViewModel), nameof(BuildingOverviewUI.BuildingViewModel.buildingName));
			List(popup.enableDisableTarget, "Buildings", typeof(BuildingOverviewUI), nameof(BuildingOverviewUI.buildings), entry);
			UIButton("CancelDestination", popup.enableDisableTarget, view.CancelSelection);

			BuildingPanelModule storage = Module("Storage", 1, typeof(ProjectAutomata.Warehouse), typeof(ManualDestinationManager));
			ProductStorageUIView products = storage.gameObject.AddComponent<ProductStorageUIView>();
			products.destinationsModule = destinations;
			storage.gameObject.AddComponent<DataBindingStaticRoot>().boundObject = products;
			// A product a row, named after it: its amount, and the button that chooses a destination for it.
			GameObject product = EngineLoop.NewPrefab("Product");
			product.AddComponent<DataBindingListElement>();
			Text(Member(product, "Name", typeof(ProductStorageUIView.ProductUIViewModel), nameof(ProductStorageUIView.ProductUIViewModel.product)), "Text", typeof(ProductDefinition), nameof(ProductDefinition.productName));
			Text(product, "Amount", typeof(ProductStorageUIView.ProductUIViewModel), nameof(ProductStorageUIView.ProductUIViewModel.amount));
			DataBindingInvoker invoker = Child("ChooseDestination", product).AddComponent<DataBindingInvoker>();
			invoker.dataBinding = product.GetComponent<DataBindingListElement>();
			invoker.method = SerializableMethodInfo.Get(typeof(ProductStorageUIView.ProductUIViewModel).GetMethod(nameof(ProductStorageUIView.ProductUIViewModel.BeginSelectingDestinationForProduct)));
			invoker.gameObject.AddComponent<ClickInvoke>().invoker = invoker;
			List(storage.gameObject, "Products", typeof(ProductStorageUIView), nameof(ProductStorageUIView.products), product);

			// A module owner's tab: a button a module that it can build ("Build Harbour"), which starts placing it in the owner's range.
			BuildingPanelModule owner = Module("Modules", 3, typeof(MultiModuleOwner));
			owner.gameObject.AddComponent<DataBindingStaticRoot>().boundObject = owner.gameObject.AddComponent<MultiModuleOwnerButtonsViewModel>();
			GameObject button = EngineLoop.NewPrefab("Module");
			button.AddComponent<DataBindingListElement>();
			Tools.Leaf<BoundName>(button, typeof(MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel), nameof(MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel.prefabName)).prefix = "Build ";
			Text(button, "Cost", typeof(MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel), nameof(MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel.cost));
			DataBindingInvoker build = button.AddComponent<DataBindingInvoker>();
			build.dataBinding = button.GetComponent<DataBindingListElement>();
			build.method = SerializableMethodInfo.Get(typeof(MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel).GetMethod(nameof(MultiModuleOwnerButtonsViewModel.ModulePrefabViewModel.Build)));
			button.AddComponent<ClickInvoke>().invoker = build;
			List(owner.gameObject, "Buttons", typeof(MultiModuleOwnerButtonsViewModel), nameof(MultiModuleOwnerButtonsViewModel.modulePrefabs), button);
			GameData.instance.RegisterObject(owner);

			// The building panel's tabs, a click selects its module.
			GameObject panel = Data<ContextBasedUI>("BuildingPanel").gameObject;
			WorldScene.Tabs(panel);
			GameData.instance.RegisterObject(storage);
			GameData.instance.RegisterObject(destinations);
		}

		/// <summary>The warehouses' distribution to their clients, the product tooltip that a choice of destination closes, the overlay and the line.</summary>
		public static void Setup(GameObject managers, GameObject ui)
		{
			Child(nameof(WarehouseDistributionSystem), managers).AddComponent<WarehouseDistributionSystem>().shopTag = Data<BuildingTag>("shop");
			TooltipManager tooltips = Child(nameof(TooltipManager), ui).AddComponent<TooltipManager>();
			tooltips.productTooltip = Child("ProductTooltip", ui).AddComponent<ProductTooltip>();
			Child(nameof(ChooseDestinationMapOverlay), ui).AddComponent<ChooseDestinationMapOverlay>().postProcessProfile = Asset<UnityEngine.Rendering.PostProcessing.PostProcessProfile>("ChooseDestination", p => { });
			GameObject line = EngineLoop.NewPrefab("ConnectionLine");
			CurvedConnectionLine curve = line.AddComponent<CurvedConnectionLine>();
			curve.lineRenderer = line.AddComponent<LineRenderer>();
			curve.lineRenderer.sharedMaterial = new Material((Shader)null) { name = "Line" };
			GameObject target = Child(nameof(BuildingToTargetLine), ui, false);
			BuildingToTargetLine toTarget = target.AddComponent<BuildingToTargetLine>();
			toTarget.linePrefab = curve;
			toTarget.distanceTextfield = Label("Distance", target);
			target.SetActive(true);
		}

		/// <summary>A tab of the building panel, shown for the buildings that have one of the types.</summary>
		internal static BuildingPanelModule Module(string name, int order, params Type[] types)
		{
			GameObject prefab = EngineLoop.NewPrefab(name);
			prefab.AddComponent<RectTransform>();
			BuildingPanelModule module = prefab.AddComponent<BuildingPanelModule>();
			module.moduleName = name;
			module.uiOrder = order;
			module.typeRules = types.Select(t => new BuildingPanelModule.ModuleTypeRule { typeName = t.AssemblyQualifiedName }).ToList();
			module.prefabRules = new List<BuildingPanelModule.ModulePrefabRule>();
			return module;
		}
	}

	/// <summary>
	/// Hands the panel's building and the chosen slot's product to the list of destinations, as the panel's prefab binds them: the
	/// list leaves out the building itself and those that don't take the product.
	/// </summary>
	public class DestinationContext : MonoBehaviour
	{
		public DestinationsPanelViewModel view;

		void Update()
		{
			view.destinationSelectionUi.contextBuilding = view.building;
			view.destinationSelectionUi.productOutputFilter = view.selectedSlot?.product;
		}
	}

	/// <summary>
	/// A destination slot's view model, made for the slot that its row stands for (its list of sources is read as it starts), and
	/// bound to the row's list of sources.
	/// </summary>
	public class SlotSources : MonoBehaviour
	{
		void Start()
		{
			ManualDestinationSlotViewModel view = gameObject.AddComponent<ManualDestinationSlotViewModel>();
			view.slot = (ManualDestinationSlot)GetComponent<DataBindingListElement>().element;
			view.destinationsManager = view.slot.destinationManager;
			transform.Find("Sources").GetComponent<DataBindingStaticRoot>().boundObject = view;
		}
	}

	/// <summary>A source in a slot's list; a click chooses it, where it can be chosen (the button is off otherwise).</summary>
	public class SourceEntry : MonoBehaviour, IPointerClickHandler
	{
		public void OnPointerClick(PointerEventData eventData)
		{
			ManualSlotDepotItemViewModel source = (ManualSlotDepotItemViewModel)GetComponent<DataBindingListElement>().element;
			if (source.canSelect)
				GetComponentInParent<ManualDestinationSlotViewModel>().SetSourcePrefab(source.sourcePrefab);
		}
	}

	/// <summary>
	/// The building's name over it ("WAREHOUSE 2", as the player named it or the game numbered it); a click on it is a click on the
	/// building, so that the script can open the panel of one of several buildings of a kind (the stand-in has no click in the world).
	/// </summary>
	public class NameLabel : MonoBehaviour, IPointerClickHandler
	{
		Building building => GetComponentInParent<Building>();

		void Update()
		{
			// (The placement's preview copies the label, with no building.)
			if (building) name = building.buildingName;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			foreach (IPointerClickHandler click in building.GetComponents<IPointerClickHandler>())
				click.OnPointerClick(eventData);
		}
	}

	/// <summary>Names a list entry after a member of its bound value (and a prefix), so that the script can click that entry.</summary>
	public class BoundName : DataBindingLeaf
	{
		public string prefix = "";

		protected override void UpdateLeaf()
		{
			if (cachedObject != null) name = prefix + cachedObject;
		}
	}

	/// <summary>A building in the list of destinations, named "To" and its name; a click picks it as the slot's destination.</summary>
	public class DestinationEntry : MonoBehaviour, IPointerClickHandler
	{
		Building building => (GetComponent<DataBindingListElement>().cachedObject as BuildingOverviewUI.BuildingViewModel)?.building;

		void Update()
		{
			if (building) name = "To " + building.buildingName;
		}

		public void OnPointerClick(PointerEventData eventData) => GetComponentInParent<DestinationsPanelViewModel>().SelectDestination(building);
	}
}
