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
	/// that finds its clients in range, its transport priorities, its clients' count), the building panel's Storage tab (the
	/// products stored, each with its choice of a destination) and Destinations tab (the destination slots and the list of
	/// destinations to pick from), and in the game scene the warehouses' distribution, the choose-destination overlay and the line
	/// from a building to its destination.
	/// </summary>
	public static class Warehouses
	{
		static T Data<T>(string name) where T : UnityEngine.Object => GameData.instance.GetAsset<T>(name);

		/// <summary>Once a process, after the base content.</summary>
		public static void Register()
		{
			foreach (ProjectAutomata.Warehouse warehouse in GameData.instance.GetAssets<Building>().Select(b => b.GetComponent<ProjectAutomata.Warehouse>()).Where(w => w))
			{
				warehouse.gameObject.AddComponent<BuildingDiscoverer>().baseRadius = 8f;
				warehouse.gameObject.AddComponent<TransportPriorityResolver>();
				warehouse.clientsStat = Asset<Stat>("clients", s => { });
				warehouse.shopTag = Data<BuildingTag>("shop");
			}

			BuildingPanelModule destinations = Module("Destinations", 2, typeof(ManualDestinationManager));
			DestinationsPanelViewModel view = destinations.gameObject.AddComponent<DestinationsPanelViewModel>();
			view.destinationSelectionUi = Child("DestinationList", destinations.gameObject).AddComponent<BuildingOverviewUI>();
			view.warehouseSelectionUI = Child("WarehouseList", destinations.gameObject).AddComponent<BuildingOverviewUI>();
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

			// The building panel's tabs, a click selects its module.
			GameObject panel = Data<ContextBasedUI>("BuildingPanel").gameObject;
			GameObject tabs = Child("Tabs", panel);
			tabs.AddComponent<DataBindingStaticRoot>().boundObject = panel.GetComponent<BuildingPanelViewModel>();
			GameObject tab = EngineLoop.NewPrefab("Tab");
			tab.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(tab, typeof(BuildingPanelTabViewModel), nameof(BuildingPanelTabViewModel.name));
			tab.AddComponent<TabClick>();
			List(tabs, "List", typeof(BuildingPanelViewModel), nameof(BuildingPanelViewModel.tabs), tab);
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
