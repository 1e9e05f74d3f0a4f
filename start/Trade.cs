using System.Linq;
using ProjectAutomata;
using UI;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// Trade with the state: the state's building (data/base/content/econ-state.json), which the world generation's region connections
	/// place once the state's roads reach the map's borders, its trading handler buying what is delivered to it at the global market's
	/// price, and the HUD's Market panel with the market's prices (the state's trade products panel), shown once the state is there.
	/// </summary>
	public static class Trade
	{
		/// <summary>Once a process, after the base content: the parts of the state's building that have no content model.</summary>
		public static void Register()
		{
			Building state = Data<Building>("state");
			// Its connections are the state's roads at the map's borders, set when the world is ready.
			state.gameObject.AddComponent<StateBuilding>().connectionsNetwork = Data<ConnectivityNetwork>("Road");
			StateTradingHandler trading = state.GetComponent<StateTradingHandler>();
			// The state sells no products of its own: its category of them holds none.
			trading.rawResourcesCategory = Scenes.Asset<ProductCategory>("stateproducts", c => c.categoryName = "Raw resources");
			GameData.instance.RegisterObject(trading.rawResourcesCategory);
			// The product category is one of the market's categories.
			ProductCategory products = Data<ProductCategory>("products");
			products.categoryGroupName = "productCategories";
			GameData.instance.UpdateObjectCategory(products);
			trading.allowIncomingTrade = true;
			// The state and the towns' shops are destinations that the player's goods can be sent to, in the list of the destinations to choose from.
			DataCategory category = Scenes.Asset<DataCategory>("statecategory", c => c.categoryName = "State");
			state.category = category;
			GameData.instance.RegisterObject(category);
			GameData.instance.RegisterObject(Scenes.Asset<BuildingSelectionCategoryGroup>("saledestinations", g => { g.groupName = "Sales"; g.categories = new[] { category, Data<DataCategory>("townbuildings") };
				g.tags = new BuildingTag[0]; g.ownedByPlayerOnly = false; g.isManualDestinationGroup = true; }));
			// A building's panel and a town center's move the camera to the building (to one of the state's roads at the map's border, for the state).
			GameObject panel = Data<ContextBasedUI>("BuildingPanel").gameObject;
			UIButton("LookAt", panel, panel.GetComponent<BuildingPanelViewModel>().LookAtBuilding);
			GameObject townPanel = Data<Building>("towncenter").GetComponent<OpenContextBasedUIOnClick>().ui.gameObject;
			UIButton("LookAt", townPanel, townPanel.GetComponent<BuildingPanelViewModel>().LookAtBuilding);
		}

		/// <summary>The world generation's step that joins the regions and the borders by the state's roads and places the state.</summary>
		public static void Compose(GameObject composition)
		{
			WGRegionConnections connections = composition.AddComponent<WGRegionConnections>();
			connections.queue = 7;
			connections._statePrefab = Data<Building>("state");
		}

		public static void Setup(GameObject actors, GameObject hud)
		{
			GameObject state = actors.transform.Find("State").gameObject;
			State actor = state.GetComponent<State>();
			actor.pathfinder = state.AddComponent<StatePathfinder>();
			actor.soldToStateStat = ScriptableObject.CreateInstance<Stat>();

			// The market: the prices of the products of a category, in the toolbar's Market panel while the state is on the map.
			GameObject toolbar = Child("Toolbar", hud);
			toolbar.AddComponent<MainUIToolbar>();
			GameObject market = Child("MarketPanel", hud, false);
			StateTradeProductsPanelUI prices = market.AddComponent<StateTradeProductsPanelUI>();
			prices.contentAnimationSet = market.AddComponent<AnimationSet>();
			prices.contentAnimationSet.animationComponents = new AnimationComponent[0];
			market.AddComponent<DataBindingStaticRoot>().boundObject = prices;
			prices.listBinding = Child("List", market).AddComponent<DataBindingListLeaf>();
			prices.listBinding.targetField = SerializableFieldPropertyInfo.Get(typeof(StateTradeProductsPanelUI).GetProperty(nameof(StateTradeProductsPanelUI.productViewModels)));
			prices.listBinding.elementPrefab = Child("Entry", prices.listBinding.gameObject, false).AddComponent<DataBindingListElement>();
			UIButton("StateTrade", toolbar, () => State.instance.OpenContextUI()).gameObject.AddComponent<MainUIToolButton>().onlyWithState = true;
			UIButton("Market", toolbar, () => market.SetActive(!market.activeSelf)).gameObject.AddComponent<MainUIToolButton>().onlyWithState = true;
			// Where the building panel has its destinations (their choice lists one group of destinations at a time), a button a group.
			BuildingPanelModule destinations = Data<BuildingPanelModule>("Destinations");
			Transform choice = destinations ? destinations.transform.Find("DestinationChoice") : null;
			if (choice && !choice.Find("Group Sales"))
				foreach (BuildingSelectionCategoryGroup group in GameData.instance.GetAssets<BuildingSelectionCategoryGroup>().Where(g => g.isManualDestinationGroup))
					UIButton("Group " + group.groupName, choice.gameObject, () => { }).gameObject.AddComponent<GroupTab>().group = group;
			Economy.Lines(market, _ => prices.productViewModels.Select(p => $"{p.productName}: {p.priceString}, sold to the state this month {State.instance.GetSoldCount(p.product, GamePeriod.month)}"));
		}
	}

	/// <summary>A group of the destinations to choose from; a click lists its buildings.</summary>
	public class GroupTab : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
	{
		public BuildingSelectionCategoryGroup group;

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{
			BuildingOverviewUI list = GetComponentInParent<DestinationsPanelViewModel>().destinationSelectionUi;
			list.SelectGroup(list.groups.First(g => g.model == group));
		}
	}
}
