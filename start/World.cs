using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UI;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// The world around the player in the game scene: world events (their definitions in data/base/content/world-event-*.json; the
	/// dynamic event, which has no content model, made here), their objectives and the events list's effects, objective and outcomes.
	/// </summary>
	public static class WorldScene
	{
		/// <summary>The assets without a content model, once per process, after the base content is loaded.</summary>
		public static void Register()
		{
			// A dynamic event: produce ore within a few days; met, the export boom follows, missed, the export slump.
			ProductGenerationDynamicEventObjective produceOre = Asset<ProductGenerationDynamicEventObjective>("produceOre", o =>
			{
				o.descriptionText = "Produce %p";
				o.productTargets = new[] { new ObjectiveProductTarget { targetName = "Ore", amount = 50,
					productFilter = new WorldEventProductFilter { fromProducts = new[] { Data<ProductDefinition>("ore") }, fromTags = new ProductTag[0], categoryRestrictions = new DataCategory[0] } } };
			});
			DynamicWorldEventData oreDrive = Asset<DynamicWorldEventData>("oreDrive", e =>
			{
				e.eventName = "Ore drive";
				e.description = "The state asks for ore";
				e.when = 4095;
				e.durationInDays = 3;
				e.objective = produceOre;
				e.positiveEffect = new DynamicWorldEventData.DynamicWorldEventEffect { eventData = Data<StaticWorldEventData>("exportBoom"), additionalEffects = new List<WorldEventEffectData>() };
				e.negativeEffect = new DynamicWorldEventData.DynamicWorldEventEffect { eventData = Data<StaticWorldEventData>("exportSlump"), additionalEffects = new List<WorldEventEffectData>() };
			});
			// Regions: the headquarters give the full permit of their region; the gatherers need the permit of the region that they stand in.
			PermitType full = Data<PermitType>("full");
			Data<ProjectAutomata.Building>("headquarters").GetComponent<Headquarters>().permitGrantedWhenBuilt = full;
			foreach (string name in new[] { "mine", "waterpump" })
			{
				ProjectAutomata.Building gatherer = Data<ProjectAutomata.Building>(name);
				gatherer.buildPermit = full;
				BuildingPlacementValidator validator = gatherer.GetComponent<BuildingPlacementValidator>();
				validator.restrictions = validator.restrictions.Append(Data<BuildingPlacementRestriction>("ownspermit")).ToArray();
			}

			// A region's permit is bought at auction: the bids are per cent of the permit's cost, and the winner gets the permit.
			GameObject info = EngineLoop.NewPrefab("PermitInfo");
			PermitAuctionInfoUI permitInfo = info.AddComponent<PermitAuctionInfoUI>();
			info.AddComponent<DataBindingStaticRoot>().boundObject = permitInfo;
			Tools.Text(info, "Region", typeof(PermitAuctionInfoUI), nameof(PermitAuctionInfoUI.regionName), "permit of ");
			AuctionDefinition permitAuction = Asset<AuctionDefinition>("permitAuction", a =>
			{
				a.title = "Region permit";
				a.startingBid = 100f;
				a.duration = 3;
				a.bidController = Asset<AssetsBidController>("permitBids", b => { b.bidType = BidController.BidType.ASCENDING; b.bidAmount = 10f; b.billCategory = Data<MoneyBillCategory>("auctions"); });
				a.rewardGenerator = Asset<AssetRewardGenerator>("permitRewards", g => g.permitType = full);
				a.customAuctionInfo = permitInfo;
			});

			// The town center's panel gets its region tab (the permit's cost, whether the player owns it, the auction's start) and
			// the tabs that select its modules.
			GameObject tab = EngineLoop.NewPrefab("RegionTab");
			tab.AddComponent<RectTransform>();
			BuildingPanelModule module = tab.AddComponent<BuildingPanelModule>();
			module.moduleName = "Region";
			module.typeRules = new List<BuildingPanelModule.ModuleTypeRule> { new BuildingPanelModule.ModuleTypeRule { typeName = typeof(TownCenter).FullName, onlyPlayerOwned = false } };
			module.prefabRules = new List<BuildingPanelModule.ModulePrefabRule>();
			RegionTabViewModel regionTab = tab.AddComponent<RegionTabViewModel>();
			regionTab.fullPermit = full;
			regionTab.resourcesToHide = new List<ProductDefinition>();
			tab.AddComponent<DataBindingStaticRoot>().boundObject = regionTab;
			Tools.Text(tab, "Worth", typeof(RegionTabViewModel), nameof(RegionTabViewModel.regionWorth), "permit ");
			Tools.Text(tab, "Owned", typeof(RegionTabViewModel), nameof(RegionTabViewModel.ownsFullPermit), "owned: ");
			Tools.Leaf<DataBindingToggleLeaf>(tab, typeof(RegionTabViewModel), nameof(RegionTabViewModel.startAuctionUiVisible)).enableDisableTarget = Child("CanAuction", tab);
			Tools.Button(tab.transform.Find("CanAuction").gameObject, "AuctionPermit", regionTab.AuctionPermit);
			GameObject panel = Data<ProjectAutomata.Building>("towncenter").GetComponent<OpenContextBasedUIOnClick>().ui.gameObject;
			Tabs(panel);

			// The mine pollutes the tiles that it stands on while it works.
			PolluterBuilding polluter = Data<ProjectAutomata.Building>("mine").gameObject.AddComponent<PolluterBuilding>();
			polluter.pollutionRate = 1f;
			polluter.aiPollutionFactor = 1f;
			polluter._updateRate = 1f;
			polluter.efficiencyFormula = Data<Formula>("pollution");
			Pollution.Register();
			foreach (UnityEngine.Object asset in new UnityEngine.Object[] { produceOre, oreDrive, permitInfo, permitAuction, permitAuction.bidController, permitAuction.rewardGenerator, module })
				GameData.instance.RegisterObject(asset);
		}

		/// <summary>The scene's parts: the objective's checker and, in each entry of the events list, its effects, objective and outcomes.</summary>
		public static void Setup(GameObject managers, GameObject ui)
		{
			WolrdEventObjectiveManager objectives = managers.GetComponentInChildren<WolrdEventObjectiveManager>(true);
			objectives.gameObject.AddComponent<WorldEventObjectiveCheckerProductGeneration>().supportedEvents = new[] { Data<DynamicWorldEventData>("oreDrive") };
			// The manager maps the events to their checkers in its ready call, before the actors (under ActorManager) restart a save's events in theirs.
			objectives.transform.SetAsFirstSibling();

			// Pollution computed on the CPU: the game's compute-shader strategy runs its shader on the graphics device, which the stand-in
			// has not, so the scene takes the game's plain strategy, which paints the polluters' tiles into its texture each day.
			PollutionManager pollution = managers.GetComponentInChildren<PollutionManager>(true);
			Object.DestroyImmediate(pollution.pollutionStrategy);
			DummyPollutionStrategy strategy = pollution.gameObject.AddComponent<DummyPollutionStrategy>();
			strategy.polluterColor = Color.red;
			strategy.cleanerColor = Color.clear;
			strategy.noiseOctaves = 1;
			strategy.colorOffset = -1f;
			pollution.pollutionStrategy = strategy;

			managers.GetComponentInChildren<PermitManager>(true).permitAuction = Data<AuctionDefinition>("permitAuction");
			// The headquarters' overview, from the HUD's HQ button: its relocation starts the build mode with new headquarters.
			GameObject actors = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().First(r => r.name == "Actors");
			GameScene.Set(actors.GetComponentInChildren<HqRelocation>(true), "_hqPrefab", Data<ProjectAutomata.Building>("headquarters"));
			GameObject overview = Child("HQOverview", ui, false);
			HQOverviewUIViewModel hq = overview.AddComponent<HQOverviewUIViewModel>();
			overview.AddComponent<DataBindingStaticRoot>().boundObject = hq;
			Tools.Text(overview, "Assets", typeof(HQOverviewUIViewModel), nameof(HQOverviewUIViewModel.totalAssets), "assets ");
			Tools.Button(overview, "Relocate", () => { hq.RelocateHq(); overview.SetActive(false); });
			UIButton("HQ", ui.transform.Find("HUD").gameObject, () => overview.SetActive(Player.localPlayer.hqBuilt));

			GameObject row = ui.transform.Find("Events/List").GetComponent<DataBindingListLeaf>().elementPrefab.gameObject;
			GameObject effect = EngineLoop.NewPrefab("Effect");
			effect.AddComponent<DataBindingListElement>();
			Tools.Text(effect, "Text", typeof(WorldEventEffectViewModel), nameof(WorldEventEffectViewModel.description));
			Tools.List(row, "Effects", typeof(WorldEventViewModel), nameof(WorldEventViewModel.effects), effect);
			Outcome(row, "Objective", nameof(WorldEventViewModel.objective), typeof(WorldEventObjectiveViewModel), nameof(WorldEventObjectiveViewModel.description), "objective: ");
			Outcome(row, "IfMet", nameof(WorldEventViewModel.positiveResult), typeof(WorldEventResultViewModel), nameof(WorldEventResultViewModel.description), "if met: ");
			Outcome(row, "IfMissed", nameof(WorldEventViewModel.negativeResult), typeof(WorldEventResultViewModel), nameof(WorldEventResultViewModel.description), "if missed: ");
		}

		/// <summary>A new game's option row's arrow that steps its value, named after the option (e.g. `NextPOLLUTION`).</summary>
		internal static void NextButton(GameObject row, TMPro.TextMeshProUGUI label, UnityEngine.Events.UnityAction next)
		{
			UnityEngine.UI.Button button = EngineLoop.NewPrefab("Next", row.transform).AddComponent<UnityEngine.UI.Button>();
			button.onClick.AddListener(next);
			NextName name = row.AddComponent<NextName>();
			name.label = label;
			name.button = button.gameObject;
		}

		// A part of a dynamic event's entry, shown where the event has it.
		static void Outcome(GameObject row, string name, string member, System.Type type, string text, string prefix)
		{
			GameObject go = Child(name, row);
			MemberBinding binding = go.AddComponent<MemberBinding>();
			binding.parent = row.GetComponent<DataBinding>();
			binding.member = SerializableFieldPropertyInfo.Get(typeof(WorldEventViewModel).GetProperty(member));
			Tools.Leaf<DataBindingToggleLeaf>(row, typeof(WorldEventViewModel), nameof(WorldEventViewModel.hasResults)).enableDisableTarget = go;
			Tools.Text(go, "Text", type, text, prefix);
		}

		/// <summary>A building panel's tabs, each named after its tab; a click selects it (the warehouse's panel has them too).</summary>
		internal static void Tabs(GameObject panel)
		{
			GameObject tabs = Child("Tabs", panel);
			tabs.AddComponent<DataBindingStaticRoot>().boundObject = panel.GetComponent<BuildingPanelViewModel>();
			GameObject tabEntry = EngineLoop.NewPrefab("Tab");
			tabEntry.AddComponent<DataBindingListElement>();
			Tools.Leaf<EntryName>(tabEntry, typeof(BuildingPanelTabViewModel), nameof(BuildingPanelTabViewModel.name));
			tabEntry.AddComponent<TabClick>();
			Tools.List(tabs, "List", typeof(BuildingPanelViewModel), nameof(BuildingPanelViewModel.tabs), tabEntry);
		}
	}

	/// <summary>Names an option row's arrow after the option that its label shows, so that a script clicks the arrow of that option.</summary>
	public class NextName : MonoBehaviour
	{
		public TMPro.TextMeshProUGUI label;
		public GameObject button;

		void Update() => button.name = "Next" + label.text.Replace(" ", "");
	}

	/// <summary>A click on a building panel's tab selects it, as the tab buttons of the engine's panel do.</summary>
	public class TabClick : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
	{
		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) =>
			GetComponentInParent<BuildingPanelViewModel>().SelectTab((BuildingPanelTabViewModel)GetComponent<DataBindingListElement>().cachedObject, true);
	}
}
