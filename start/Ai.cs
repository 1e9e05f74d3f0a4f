using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.EventSystems;
using UI;
using UI.DataBindings;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The computer players' part of the game scene: the AI player prefab (the human player's actor parts, with the AI's own agents,
	/// building queue, zones and behaviour tree), its personality, its name list and its behaviour tree brain. The tree is assembled
	/// from the game's own tasks: free unlocks, a product goal, its zone, the next product towards it, and building for it. Its
	/// expansion agent offers to buy the player's regions or auctions free ones.
	/// </summary>
	public static class Ai
	{
		/// <summary>Once a process, after the base content.</summary>
		public static void Register()
		{
			GameObject prefab = EngineLoop.NewPrefab("AiPlayer");
			AiPlayer player = prefab.AddComponent<AiPlayer>();
			prefab.AddComponent<MoneyAgent>();
			prefab.AddComponent<ActorModifiers>();
			foreach (Type part in new[] { typeof(WorldEventAgent), typeof(TechTreeAgent), typeof(AiPlayerContractsAgent), typeof(CompanyStats), typeof(ActorStatisticsAgent),
				typeof(LogisticNetworkAgent), typeof(AiPlayerRegionPurchaseAgent), typeof(BankruptcyAgent), typeof(AuctionsAgent), typeof(AiPlayerCompanySharesAgent),
				typeof(PollutionEffectsHandler), typeof(TransportPriorityOverride), typeof(ActorPlacementFinder), typeof(AiPlayerZoneManager) })
				prefab.AddComponent(part);
			// Its logistics rules from its tech tree, as the player's: no unlocks, tunnels and bridges open from the start.
			TechTreeLogistics logistics = prefab.AddComponent<TechTreeLogistics>();
			logistics.networkTierUnlocks = new TechTreeLogistics.ConnectivityNetworkTierUnlock[0];
			logistics.networkSpeedUnlocks = new TechTreeLogistics.ConnectivityNetworkTierSpeedUnlock[0];
			logistics.networkCostUnlocks = new TechTreeLogistics.ConnectivityNetworkTierCostUnlock[0];
			logistics.vehicleCapacityUnlocks = new List<TechTreeLogistics.VehicleCapacityUnlock>();
			logistics.tunnelsBridgesCostUnlockMultiplier = logistics.tunnelsBridgesSpeedUnlockMultiplier = 1f;
			prefab.GetComponent<LogisticNetworkAgent>().resolver = ScriptableObject.CreateInstance<SmartRequestResolver>();
			LoansAgent loans = prefab.AddComponent<LoansAgent>();
			loans.starterLoan = Data<LoanInfo>("starterloan");
			loans.starterLoanBillCategory = loans.loansTakenRepayedBillCategory = loans.loanPaymentsBillCategory = Data<MoneyBillCategory>("loans");
			AiPlayerCompanySharesAgent shares = prefab.GetComponent<AiPlayerCompanySharesAgent>();
			shares.bundlePurchaseBillCategory = Data<MoneyBillCategory>("shares");
			prefab.GetComponent<AiPlayerRegionPurchaseAgent>().billCategory = Data<MoneyBillCategory>("regions");
			// A share bundle of another company every three to five months: all ten take it over, so the player outlasts the rival's first years.
			shares.purchaseInitialCooldownInMonths = shares.purchaseCooldownInMonths = new RangedInt(3, 6);
			PlacementFinder finder = prefab.GetComponent<ActorPlacementFinder>().placementFinder = ScriptableObject.CreateInstance<BreadthFirstSearchPlacementFinder>();
			finder.validator = ScriptableObject.CreateInstance<PlacementValidator>();
			finder.validator.network = Data<ConnectivityNetwork>("Road");
			finder.evaluator = ScriptableObject.CreateInstance<PlacementEvaluator>();
			AiPlayerBuildingQueue queue = prefab.AddComponent<AiPlayerBuildingQueue>();
			queue.hq = Data<ProjectAutomata.Building>("headquarters");
			queue.network = Data<ConnectivityNetwork>("Road");
			queue.warehouse = Data<ProjectAutomata.Building>("aiwarehouse");
			// (The warehouse's parts that have no content model are put on it with the player's, start/Warehouse.cs.)
			// The content's products are all made by a recipe: none is a raw resource gathered from the region; they are made in the industrial zone.
			AiPlayerZoneManager zones = prefab.GetComponent<AiPlayerZoneManager>();
			zones.rawResourceCategory = Asset<ProductCategory>("rawresources", c => c.categoryName = "Raw resources");
			// Its expansion: a year after it starts, when it has grown in its first region, and every month or two after each try, it
			// offers to buy a region of the player's that it wants (one with a resource it lacks, or room when its zones are full) or
			// else auctions a free one.
			ExpansionAgent expansion = prefab.AddComponent<ExpansionAgent>();
			expansion.rawResourceCategory = zones.rawResourceCategory;
			expansion.fullPermitType = Data<PermitType>("full");
			expansion.initialCooldown = new RangedInt(360, 420);
			expansion.cooldown = new RangedInt(30, 60);
			// The state sells the raw resources.
			Data<ProjectAutomata.Building>("state").GetComponent<StateTradingHandler>().rawResourcesCategory = zones.rawResourceCategory;
			zones.producerCategories = new List<BuildingCategory>();
			zones.industrialProducts = new List<ProductCategory> { Data<ProductCategory>("products") };
			zones.ruralProducts = new List<ProductCategory>();
			BuildingCategory gatherers = Asset<BuildingCategory>("aigatherers", c => c.categoryName = "Gatherers");

			// A turn: free unlocks, a product goal (a town's shop to deliver to), the deliveries of the goals from their zones'
			// warehouses; then for the most urgent goal its zone with a warehouse, the next product towards it, and a building for it,
			// with its recipe and its transport to the warehouse.
			SharedBuilding lastBuilt = new SharedBuilding { Name = "lastBuilt" };
			SharedRegionZone goalZone = new SharedRegionZone { Name = "productGoalZone" }, whereToBuild = new SharedRegionZone { Name = "whereToBuild" };
			Sequence turn = new Sequence();
			turn.Children.AddRange(new BehaviorDesigner.Runtime.Tasks.Task[] { new FreeUnlocksAction(), new AddProductGoalAction(), new SetupProductGoalsDeliveriesAction(),
				new ChooseProductGoalAction { result = new SharedAiProductGoal { Name = "productGoal" } },
				new GetProductGoalProductionZoneAction { result = goalZone },
				new EnsureZoneLogisticsAction { warehouse = queue.warehouse.gameObject, zone = goalZone },
				new ChooseNextProductAction { result = new SharedProductDefinition { Name = "product" } },
				new PrepareToBuildForNextProductAction { rawResourceCategory = zones.rawResourceCategory },
				new EnsureZoneLogisticsAction { warehouse = queue.warehouse.gameObject, zone = whereToBuild },
				new BuildForNextProductAction { gathererCategory = gatherers, building = lastBuilt },
				new SetRecipe { gathererCategory = gatherers, producer = lastBuilt },
				new SetupTransportAction { gathererCategory = gatherers, productionZone = goalZone, lastBuilt = lastBuilt, lastBuiltZone = whereToBuild } });
			prefab.AddComponent<BehaviorTree>().RootTask = turn;
			player.brain = Asset<BehaviourTreeAiPlayerBrain>("treebrain", b => { });

			GameData.instance.RegisterObject(player);
			GameData.instance.RegisterObject(Asset<AiPlayerPersonality>("rival", p => p.freeUnlocks = new List<TechTreeUnlock>()));
			GameData.instance.RegisterObject(Asset<AiPlayerNameList>("rivalnames", l => { l.names = new List<string> { "Acme", "Globex", "Initech" }; l.suffixes = new List<string> { "Industries", "Corp" }; }));
			Bankruptcy.Register(prefab);
		}

		/// <summary>
		/// The main menu's part: each world option row gets a Next arrow, named after its row once the panel has filled it (the rivals
		/// row's is "RIVALS Next"), that steps the row's value as the options screen's arrows do.
		/// </summary>
		public static void Menu(WorldOptionsUI world)
		{
			GameObject next = EngineLoop.NewPrefab("Next", world.prefabs[0].prefab.transform);
			next.AddComponent<RectTransform>();
			next.AddComponent<NextArrow>();
		}

		// The company row's shares part is bound to the row's CompanySharesViewModel, as the engine's scene binds a nested view model.
		class SharesBinding : DataBinding
		{
			public override SerializableType targetType => SerializableType.Get(typeof(CompanySharesViewModel));
			public override string dataBindingName => "Company shares";
			protected override object targetObject => (GetComponentInParent<DataBindingListElement>().element as PlayerInfoViewModel)?.companySharesViewModel;
		}

		class NextArrow : MonoBehaviour, IPointerClickHandler
		{
			void Start() => name = GetComponentInParent<OptionUI>().label.text + " Next";

			public void OnPointerClick(PointerEventData eventData) => GetComponentInParent<EnumSelectionControl>().Next();
		}

		/// <summary>
		/// The game scene's part: a rival takes its turn every day; the player's shares are paid for under the shares' bill category. The
		/// HUD's Companies button opens the companies' overview (PlayersInfoUIPanel): a row a company with its name, its headquarters'
		/// region, its regions, its cashflow and its company value, and the share bundles with their owners.
		/// </summary>
		public static void Setup(GameObject managers, GameObject actors)
		{
			GameObject hud = UnityEngine.Object.FindObjectOfType<UIManager>(true).uiRoot.transform.Find("HUD").gameObject;
			GameObject panel = Child("CompaniesPanel", hud, false);
			PlayersInfoUIPanel companies = panel.AddComponent<PlayersInfoUIPanel>();
			companies.buildingCountInfo = new PlayerInfoViewModel.PlayerBuildingsCountInfo[0];
			companies.cashflowLabels = new List<string> { "Bleeding", "Losing", "Gaining", "Prospering" };
			companies.cahsflowColors = new[] { Color.red, Color.yellow, Color.green, Color.cyan };
			panel.AddComponent<DataBindingStaticRoot>().boundObject = companies;
			GameObject row = EngineLoop.NewPrefab("Company");
			row.AddComponent<DataBindingListElement>();
			foreach (string member in new[] { nameof(PlayerInfoViewModel.actorName), nameof(PlayerInfoViewModel.hqRegion), nameof(PlayerInfoViewModel.regionCount), nameof(PlayerInfoViewModel.cashflow) })
				Tools.Text(row, member, typeof(PlayerInfoViewModel), member);
			GameObject shares = Child("Shares", row);
			shares.AddComponent<SharesBinding>();
			Tools.Text(shares, "Value", typeof(CompanySharesViewModel), nameof(CompanySharesViewModel.companyValueCurrencyString), "Value ");
			GameObject bundle = EngineLoop.NewPrefab("Bundle");
			bundle.AddComponent<DataBindingListElement>();
			Tools.Text(bundle, "Owner", typeof(SharesBundleViewModel), nameof(SharesBundleViewModel.owner), "Share of ");
			Tools.List(shares, "Bundles", typeof(CompanySharesViewModel), nameof(CompanySharesViewModel.bundles), bundle);
			DataBindingListLeaf list = Child("Companies", panel).AddComponent<DataBindingListLeaf>();
			list.targetField = SerializableFieldPropertyInfo.Get(typeof(PlayersInfoUIPanel).GetField(nameof(PlayersInfoUIPanel.players)));
			list.elementPrefab = row.GetComponent<DataBindingListElement>();
			UIButton("Companies", hud, companies.TogglePanel);

			// A rival's offer for one of the player's regions opens the offer window (PermitPurchaseOfferWindowViewModel): who offers
			// how much for which region, with Accept and Reject.
			GameObject offer = Child("PermitOffer", hud, false);
			PermitPurchaseOfferWindowViewModel window = offer.AddComponent<PermitPurchaseOfferWindowViewModel>();
			offer.AddComponent<DataBindingStaticRoot>().boundObject = window;
			Tools.Text(offer, "Company", typeof(PermitPurchaseOfferWindowViewModel), nameof(PermitPurchaseOfferWindowViewModel.offeringActorName), "Offer from ");
			Tools.Text(offer, "Region", typeof(PermitPurchaseOfferWindowViewModel), nameof(PermitPurchaseOfferWindowViewModel.regionName), "For the permit of ");
			Tools.Text(offer, "Amount", typeof(PermitPurchaseOfferWindowViewModel), nameof(PermitPurchaseOfferWindowViewModel.offeredAmountCurrencyString), "Price ");
			UIButton("AcceptOffer", offer, window.AcceptOffer);
			UIButton("RejectOffer", offer, window.RejectOffer);

			((RoundRobinAiSchedulingStrategy)managers.GetComponentInChildren<AiPlayerManager>(true).schedulingStrategy).interval = 1;
			actors.transform.Find("Player").GetComponent<CompanySharesAgent>().bundlePurchaseBillCategory = Data<MoneyBillCategory>("shares");
		}
	}
}
