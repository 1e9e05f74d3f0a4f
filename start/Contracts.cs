using System;
using System.Collections.Generic;
using System.Reflection;
using ProjectAutomata;
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// Contracts, auctions and PR campaigns in the game scene: the town center as the contracts' target, with its offer icon and its
	/// panel whose contracts tab accepts or rejects the offer; the auction panel with its bid button; the player's
	/// contracts and of the running PR campaigns. The contract generator, the bill categories and the notifications come from
	/// data/base/content/contract-*.json; the auction and PR assets, which have no content model, are made here.
	/// </summary>
	public static class Contracts
	{
		static AudioEvent silence;

		/// <summary>The prefabs and assets, once per process, after the base content is loaded.</summary>
		public static void Register()
		{
			// Sound plays nothing here: one silent sound for every event.
			silence = Asset<SimpleAudioEvent>("silence", a => { });
			// The town center takes the contracts' deliveries (its slots bound what a truck may reserve there).
			GameObject center = Data<Building>("towncenter").gameObject;
			center.AddComponent<ContractConsumeStorage>().slots = 100;
			center.AddComponent<ContractsTarget>();

			// The town center's panel and its contracts tab: the offer, its reward and penalty, accept and reject.
			GameObject panel = EngineLoop.NewPrefab("TownPanel");
			panel.AddComponent<RectTransform>();
			ContextBasedUI window = panel.AddComponent<ContextBasedUI>();
			BuildingPanelViewModel panelView = panel.AddComponent<BuildingPanelViewModel>();
			panelView.content = Child("Content", panel).AddComponent<RectTransform>();
			panelView.contentAnimation = panel.AddComponent<AnimationSet>();
			center.GetComponent<OpenContextBasedUIOnClick>().ui = window;

			GameObject tab = EngineLoop.NewPrefab("ContractsTab");
			tab.AddComponent<RectTransform>();
			BuildingPanelModule module = tab.AddComponent<BuildingPanelModule>();
			module.moduleName = "Contracts";
			module.typeRules = new List<BuildingPanelModule.ModuleTypeRule> { new BuildingPanelModule.ModuleTypeRule { typeName = typeof(TownCenter).FullName, onlyPlayerOwned = false } };
			module.prefabRules = new List<BuildingPanelModule.ModulePrefabRule>();
			SettlementContractsUIView offer = tab.AddComponent<SettlementContractsUIView>();
			tab.AddComponent<DataBindingStaticRoot>().boundObject = offer;
			Text(tab, "Accepted", typeof(SettlementContractsUIView), nameof(SettlementContractsUIView.hasContract), "accepted: ");
			GameObject contract = Member(tab, "Contract", typeof(SettlementContractsUIView), nameof(SettlementContractsUIView.currentContractView));
			ContractTexts(contract);
			GameObject reward = Member(contract, "Reward", typeof(ContractUIView), nameof(ContractUIView.reward));
			Text(reward, "Amount", typeof(ContractResultUIView), nameof(ContractResultUIView.monetaryRewardString), "reward ");
			GameObject penalty = Member(contract, "Penalty", typeof(ContractUIView), nameof(ContractUIView.penalty));
			Text(penalty, "Amount", typeof(ContractResultUIView), nameof(ContractResultUIView.monetaryRewardString), "penalty ");
			Invoke(tab, "Accept", typeof(SettlementContractsUIView), nameof(SettlementContractsUIView.AcceptContract));
			Invoke(tab, "Reject", typeof(SettlementContractsUIView), nameof(SettlementContractsUIView.RejectContract));

			// The offer's icon over the town center opens the panel on the contracts tab.
			GameObject iconObject = EngineLoop.NewPrefab("ContractOffer");
			iconObject.AddComponent<RectTransform>();
			SettlementActionIcon icon = iconObject.AddComponent<SettlementActionIcon>();
			icon.contractsModule = module;
			icon.OnVisibilityChanged = new TargetedUIElement.VisibilityChangedEvent();
			Set(icon, "_iconType", OverlayIcon.IconType.Settlement);
			Set(icon, "_icon", Child("Icon", iconObject).AddComponent<SVGImporter.SVGImage>());
			Set(icon, "_tracker", iconObject.AddComponent<TrackGameObject>());
			iconObject.AddComponent<DataBindingStaticRoot>().boundObject = icon;
			Invoke(iconObject, null, typeof(SettlementActionIcon), nameof(SettlementActionIcon.ShowPanel));
			Label("Label", iconObject).text = "Contract offer";

			// The town pays the reward and takes the penalty.
			Settlement town = Data<Settlement>("settlement");
			if (!town.GetComponent<MoneyAgent>()) town.gameObject.AddComponent<MoneyAgent>().infiniteMoney = true;
			SettlementContractManager contracts = town.GetComponent<SettlementContractManager>();
			contracts.contractGenerator = Data<ContractGenerator>("contracts");
			contracts.iconPrefab = icon;
			contracts.contractOfferedEvent = contracts.contractAcceptedEvent = contracts.contractRejectedEvent = contracts.contractCompletedEvent = contracts.contractFailedEvent = silence;

			// A town's offer goes to auction, as the contract spawner puts it: the bids lower the price that the town pays, in per cent of
			// the market price, and the winner takes the contract.
			GameObject offerInfo = EngineLoop.NewPrefab("ContractInfo");
			ContractsAuctionInfoUI offerInfoUI = offerInfo.AddComponent<ContractsAuctionInfoUI>();
			offerInfo.AddComponent<DataBindingStaticRoot>().boundObject = offerInfoUI;
			Text(offerInfo, "Description", typeof(ContractsAuctionInfoUI), nameof(ContractsAuctionInfoUI.descriptionString));
			Text(offerInfo, "Until", typeof(ContractsAuctionInfoUI), nameof(ContractsAuctionInfoUI.completionDate), "until ");
			AuctionDefinition contractAuction = Asset<AuctionDefinition>("contractAuction", a =>
			{
				a.title = "Contract";
				a.startingBid = 150f;
				a.duration = 3;
				a.bidController = Asset<ContractBidController>("contractBids", b => { b.bidType = BidController.BidType.DESCENDING; b.bidAmount = 10f; });
				a.rewardGenerator = Asset<ContractRewardGenerator>("contractRewards", g => { });
				a.customAuctionInfo = offerInfoUI;
			});

			// A PR campaign is won at auction: the winner's loans in the town cost less for some months. A second, dearer campaign
			// starts above what a new company has.
			PrAndMarketingEventSource source = Data<Settlement>("settlement").gameObject.AddComponent<PrAndMarketingEventSource>();
			source.notificationSpecification = Data<NotificationSpecification>("prEvent");
			PrAndMarketingEventDefinition campaign = Asset<PrAndMarketingEventDefinition>("loansCampaign", e =>
			{
				e.eventDescription = "Loans in the town cost {interest}% less for {duration} months";
				e.duration = new RangedInt(1, 2);
				e.targets = new List<PrAndMarketingEventDefinition.PrAndMarketingEventTargetDefinition>();
				e.effects = new List<PrAndMarketingEventDefinition.PrAndMarketingEventEffectDefinition> { new PrAndMarketingEventDefinition.PrAndMarketingEventEffectDefinition {
					id = "interest", target = "", modifier = new RangedInt(-20, -20), type = Asset<LoansInterestPrAndMarketingEventEffectType>("loansInterest", t => { }) } };
			});
			GameObject info = EngineLoop.NewPrefab("CampaignInfo");
			PrAndMarketingAuctionInfoUI infoUI = info.AddComponent<PrAndMarketingAuctionInfoUI>();
			info.AddComponent<DataBindingStaticRoot>().boundObject = infoUI;
			Text(info, "Description", typeof(PrAndMarketingAuctionInfoUI), nameof(PrAndMarketingAuctionInfoUI.eventDescrition));
			PrAndMarketingBidController bids = Asset<PrAndMarketingBidController>("prBids", b => b.billCategory = Data<MoneyBillCategory>("auctions"));
			bids.bidAmount = 10000f;
			PrAndMarketingAuctionDefinition Auction(string name, string title, float startingBid) => Asset<PrAndMarketingAuctionDefinition>(name, a =>
			{
				a.title = title;
				a.startingBid = startingBid;
				a.duration = 3;
				a.bidController = bids;
				a.customAuctionInfo = infoUI;
				a.rewardEvent = campaign;
			});
			foreach (UnityEngine.Object asset in new UnityEngine.Object[] { module, window, contractAuction, contractAuction.bidController, contractAuction.rewardGenerator, offerInfoUI, campaign, campaign.effects[0].type, bids, infoUI,
				Auction("prCampaign", "Loans campaign", 100000f), Auction("prGala", "Gala campaign", 5000000f) })
				GameData.instance.RegisterObject(asset);
		}

		/// <summary>The scene's parts: the bill category of contracts, the auction panel, the player's contracts and the PR campaigns.</summary>
		public static void Setup(GameObject ui, GameObject managers)
		{
			managers.GetComponentInChildren<MoneyManager>(true).contracts = Data<MoneyBillCategory>("contracts");
			// Offers come from the console's offer alone: the spawner's daily chance of an offer of its own stays at none.
			Child("ContractSpawner", managers).AddComponent<ContractSpawner>().auctionDefinition = Data<AuctionDefinition>("contractAuction");

			GameObject auctions = Child("Auctions", ui);
			AuctionUIPanel auctionPanel = auctions.AddComponent<AuctionUIPanel>();
			auctionPanel.winAlertNotification = Data<NotificationSpecification>("auctionWon");
			auctionPanel.loseAlertNotification = Data<NotificationSpecification>("auctionLost");
			auctionPanel.playerBidAudioEvent = auctionPanel.aiBidAudioEvent = auctionPanel.auctionEndAiWinAudioEvent = auctionPanel.auctionEndPlayerWinAudioEvent = auctionPanel.auctionStartAudioEvent = silence;
			GameObject panel = auctionPanel.panel = Child("Auction", auctions, false);
			panel.AddComponent<DataBindingStaticRoot>().boundObject = auctionPanel;
			auctionPanel.customAuctionInfo = Child("Info", panel).transform;
			GameObject auction = Member(panel, "Current", typeof(AuctionUIPanel), nameof(AuctionUIPanel.currentAuction));
			Text(auction, "Title", typeof(AuctionViewModel), nameof(AuctionViewModel.title));
			Text(auction, "StartBid", typeof(AuctionViewModel), nameof(AuctionViewModel.startBid), "starting bid ");
			Text(auction, "Days", typeof(AuctionViewModel), nameof(AuctionViewModel.remainingDays), "days left ");
			Text(panel, "PlayerBid", typeof(AuctionUIPanel), nameof(AuctionUIPanel.playerBid), "your bid ");
			Text(panel, "Highest", typeof(AuctionUIPanel), nameof(AuctionUIPanel.isHighest), "highest: ");
			Text(panel, "CanBid", typeof(AuctionUIPanel), nameof(AuctionUIPanel.canBid), "can bid: ");
			Invoke(panel, "Bid", typeof(AuctionUIPanel), nameof(AuctionUIPanel.MakeBid));

			GameObject playerContracts = Child("PlayerContracts", ui);
			MainContractsUIView list = playerContracts.AddComponent<MainContractsUIView>();
			playerContracts.AddComponent<DataBindingStaticRoot>().boundObject = list;
			GameObject row = EngineLoop.NewPrefab("Contract");
			row.AddComponent<DataBindingListElement>();
			ContractTexts(row);
			Text(row, "Progress", typeof(MainUIContractUIView), nameof(MainUIContractUIView.progressString));
			// A click on a contract (its icon) opens its building's panel on the contract's tab.
			Invoke(row, null, typeof(ContractUIView), nameof(ContractUIView.OpenBuildingPanelOnClick));
			List(playerContracts, "List", typeof(MainContractsUIView), nameof(MainContractsUIView.regularContracts), row);
			// An advancement's contract: its town, what it needs, how much is delivered and its pay out; a click opens the town's Advancement tab.
			GameObject advancement = EngineLoop.NewPrefab("Contract");
			advancement.AddComponent<DataBindingListElement>();
			Text(advancement, "Destination", typeof(ContractUIView), nameof(ContractUIView.destination));
			Text(advancement, "Amount", typeof(ContractUIView), nameof(ContractUIView.amountString));
			Text(advancement, "Delivered", typeof(ContractUIView), nameof(ContractUIView.delivered), "delivered ");
			Text(advancement, "PayOut", typeof(ContractUIView), nameof(ContractUIView.payoutSum), "pay out ");
			Invoke(advancement, null, typeof(ContractUIView), nameof(ContractUIView.OpenBuildingPanelOnClick));
			List(playerContracts, "Advancement", typeof(MainContractsUIView), nameof(MainContractsUIView.advancementContracts), advancement);

			GameObject events = Child("Events", ui);
			WorldEventManagerViewModel eventsView = events.AddComponent<WorldEventManagerViewModel>();
			eventsView.uiLocalizedText = new WorldEventManagerViewModel.UiLocalizedText { tagNames = new TagNamesMap
				{ products = new TagNamesMap.ProductTagNameMapping[0], buildings = new TagNamesMap.BuildingTagNameMapping[0] } };
			events.AddComponent<DataBindingStaticRoot>().boundObject = eventsView;
			GameObject eventRow = EngineLoop.NewPrefab("Event");
			eventRow.AddComponent<DataBindingListElement>();
			Text(eventRow, "Name", typeof(WorldEventViewModel), nameof(WorldEventViewModel.eventName));
			Text(eventRow, "Description", typeof(WorldEventViewModel), nameof(WorldEventViewModel.eventDescription));
			List(events, "List", typeof(WorldEventManagerViewModel), nameof(WorldEventManagerViewModel.worldEvents), eventRow);
		}

		static void ContractTexts(GameObject parent)
		{
			Text(parent, "Description", typeof(ContractUIView), nameof(ContractUIView.descriptionString));
			Text(parent, "Amount", typeof(ContractUIView), nameof(ContractUIView.amountString));
			Text(parent, "EndDate", typeof(ContractUIView), nameof(ContractUIView.endDateString), "until ");
		}

		static void Set(object o, string field, object value) => GameScene.Set(o, field, value);

		internal static SerializableFieldPropertyInfo Field(Type type, string member) =>
			type.GetProperty(member) is PropertyInfo property ? SerializableFieldPropertyInfo.Get(property) : SerializableFieldPropertyInfo.Get(type.GetField(member));

		internal static void Text(GameObject parent, string name, Type type, string member, string prefix = "")
		{
			GameObject go = Child(name, parent);
			DataBindingTMProTextLeaf leaf = go.AddComponent<DataBindingTMProTextLeaf>();
			leaf.targetField = Field(type, member);
			leaf.text = go.AddComponent<TextMeshProUGUI>();
			leaf.preConcatText = prefix;
		}

		internal static void List(GameObject parent, string name, Type type, string member, GameObject element)
		{
			DataBindingListLeaf leaf = Child(name, parent).AddComponent<DataBindingListLeaf>();
			leaf.targetField = Field(type, member);
			leaf.elementPrefab = element.GetComponent<DataBindingListElement>();
		}

		// A button (or, with no name, the object itself) that calls a method of the object bound above it.
		internal static void Invoke(GameObject parent, string name, Type type, string method)
		{
			GameObject go = name == null ? parent : Child(name, parent);
			if (name != null) Label("Label", go).text = name;
			DataBindingInvoker invoker = go.AddComponent<DataBindingInvoker>();
			invoker.dataBinding = parent.GetComponentInParent<DataBinding>(true);
			invoker.method = SerializableMethodInfo.Get(type.GetMethod(method, Type.EmptyTypes));
			go.AddComponent<ClickInvoke>().invoker = invoker;
		}

		internal static GameObject Member(GameObject parent, string name, Type type, string member)
		{
			GameObject go = Child(name, parent);
			MemberBinding binding = go.AddComponent<MemberBinding>();
			binding.parent = parent.GetComponentInParent<DataBinding>(true);
			binding.member = Field(type, member);
			return go;
		}
	}

	/// <summary>
	/// Binds a member of the object that the binding above it holds, as the engine scene's nested views bind a view model's part.
	/// </summary>
	public class MemberBinding : DataBinding
	{
		public DataBinding parent;
		public SerializableFieldPropertyInfo member;

		public override SerializableType targetType => ReflectionSerializableCache<Type, SerializableType>.Get(member.fieldPropertyType);
		public override string dataBindingName => "Member";
		protected override object targetObject => parent.cachedObject == null ? null : member.ExtractValue(parent.cachedObject);
	}
}
