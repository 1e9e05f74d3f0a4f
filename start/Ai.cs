using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.EventSystems;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The computer players' part of the game scene: the AI player prefab (the human player's actor parts, with the AI's own agents,
	/// building queue, zones and behaviour tree), its personality, its name list and its behaviour tree brain. The tree is assembled
	/// from the game's own tasks: free unlocks, a product goal, its zone, the next product towards it, and building for it.
	/// </summary>
	public static class Ai
	{
		static T Data<T>(string name) where T : UnityEngine.Object => GameData.instance.GetAsset<T>(name);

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
			prefab.GetComponent<LogisticNetworkAgent>().resolver = ScriptableObject.CreateInstance<SmartRequestResolver>();
			LoansAgent loans = prefab.AddComponent<LoansAgent>();
			loans.starterLoan = Data<LoanInfo>("starterloan");
			loans.starterLoanBillCategory = loans.loansTakenRepayedBillCategory = loans.loanPaymentsBillCategory = Data<MoneyBillCategory>("loans");
			AiPlayerCompanySharesAgent shares = prefab.GetComponent<AiPlayerCompanySharesAgent>();
			shares.bundlePurchaseBillCategory = Data<MoneyBillCategory>("shares");
			shares.purchaseInitialCooldownInMonths = shares.purchaseCooldownInMonths = new RangedInt(1, 2);
			PlacementFinder finder = prefab.GetComponent<ActorPlacementFinder>().placementFinder = ScriptableObject.CreateInstance<BreadthFirstSearchPlacementFinder>();
			finder.validator = ScriptableObject.CreateInstance<PlacementValidator>();
			finder.validator.network = Data<ConnectivityNetwork>("Road");
			finder.evaluator = ScriptableObject.CreateInstance<PlacementEvaluator>();
			AiPlayerBuildingQueue queue = prefab.AddComponent<AiPlayerBuildingQueue>();
			queue.hq = Data<ProjectAutomata.Building>("headquarters");
			queue.network = Data<ConnectivityNetwork>("Road");
			AiPlayerZoneManager zones = prefab.GetComponent<AiPlayerZoneManager>();
			zones.rawResourceCategory = Data<ProductCategory>("products");
			zones.producerCategories = new List<BuildingCategory>();
			zones.industrialProducts = new List<ProductCategory>();
			zones.ruralProducts = new List<ProductCategory>();

			Sequence turn = new Sequence();
			turn.Children.AddRange(new BehaviorDesigner.Runtime.Tasks.Task[] { new FreeUnlocksAction(), new AddProductGoalAction(), new ChooseProductGoalAction { result = new SharedAiProductGoal { Name = "productGoal" } },
				new GetProductGoalProductionZoneAction { result = new SharedRegionZone { Name = "productGoalZone" } },
				new ChooseNextProductAction { result = new SharedProductDefinition { Name = "product" } },
				new PrepareToBuildForNextProductAction { rawResourceCategory = zones.rawResourceCategory }, new BuildForNextProductAction() });
			prefab.AddComponent<BehaviorTree>().RootTask = turn;
			player.brain = Asset<BehaviourTreeAiPlayerBrain>("treebrain", b => { });

			GameData.instance.RegisterObject(player);
			GameData.instance.RegisterObject(Asset<AiPlayerPersonality>("rival", p => p.freeUnlocks = new List<TechTreeUnlock>()));
			GameData.instance.RegisterObject(Asset<AiPlayerNameList>("rivalnames", l => { l.names = new List<string> { "Acme", "Globex", "Initech" }; l.suffixes = new List<string> { "Industries", "Corp" }; }));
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

		class NextArrow : MonoBehaviour, IPointerClickHandler
		{
			void Start() => name = GetComponentInParent<OptionUI>().label.text + " Next";

			public void OnPointerClick(PointerEventData eventData) => GetComponentInParent<EnumSelectionControl>().Next();
		}

		/// <summary>The game scene's part: a rival takes its turn every day; the player's shares are paid for under the shares' bill category.</summary>
		public static void Setup(GameObject managers, GameObject actors)
		{
			((RoundRobinAiSchedulingStrategy)managers.GetComponentInChildren<AiPlayerManager>(true).schedulingStrategy).interval = 1;
			actors.transform.Find("Player").GetComponent<CompanySharesAgent>().bundlePurchaseBillCategory = Data<MoneyBillCategory>("shares");
		}
	}
}
