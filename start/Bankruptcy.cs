using System.Linq;
using System.Reflection;
using ProjectAutomata;
using UI.DataBindings;
using UnityEngine;
using static Start.Scenes;

namespace Start
{
	/// <summary>
	/// A company that fails: the player's bankruptcy screen (BankruptcyUI: the one bankruptcy loan of data/base/content/econ-bankruptcyloan.json,
	/// giving up, the game over and the way back to the main menu), a bankrupt rival's assets at auction (its buildings and full-permit
	/// regions, AssetsAuctionInfoUI telling what is sold) and the hostile takeover's panel (HostileTakeoverPanelViewModel).
	/// </summary>
	public static class Bankruptcy
	{
		/// <summary>Once a process: the assets auction, which the rivals' bankruptcy agents start.</summary>
		public static void Register(GameObject aiPrefab)
		{
			GameObject info = EngineLoop.NewPrefab("AssetsInfo");
			AssetsAuctionInfoUI assetsInfo = info.AddComponent<AssetsAuctionInfoUI>();
			info.AddComponent<DataBindingStaticRoot>().boundObject = assetsInfo;
			Tools.Text(info, "Seller", typeof(AssetsAuctionInfoUI), nameof(AssetsAuctionInfoUI.sellerName), "assets of ");
			foreach (string member in new[] { nameof(AssetsAuctionInfoUI.regionCount), nameof(AssetsAuctionInfoUI.factoriesCount), nameof(AssetsAuctionInfoUI.gatherersCount),
				nameof(AssetsAuctionInfoUI.farmsCount), nameof(AssetsAuctionInfoUI.warehousesCount) })
				Tools.Text(info, member, typeof(AssetsAuctionInfoUI), member, member.Replace("Count", "") + " ");
			// The bids are per cent of the assets' worth: half the buildings' cost and the regions' permits.
			AuctionDefinition auction = Asset<AuctionDefinition>("assetsAuction", a =>
			{
				a.title = "Bankrupt company's assets";
				a.startingBid = 50f;
				a.duration = 3;
				a.bidController = Asset<AssetsBidController>("assetsBids", b => { b.bidType = BidController.BidType.ASCENDING; b.bidAmount = 10f; b.billCategory = Data<MoneyBillCategory>("auctions"); });
				a.rewardGenerator = Asset<BankruptcyRewardGenerator>("assetsRewards", g => g.permitType = Data<PermitType>("full"));
				a.customAuctionInfo = assetsInfo;
			});
			foreach (Object asset in new Object[] { assetsInfo, auction, auction.bidController, auction.rewardGenerator })
				GameData.instance.RegisterObject(asset);
			aiPrefab.GetComponent<BankruptcyAgent>().assetsAuction = auction;
		}

		/// <summary>
		/// The scene's fullscreen panels: the bankruptcy screen (the loan's terms, TakeLoan and GiveUp while a bankruptcy loan may be
		/// taken, else the game over with ReturnToMainMenu) and the hostile takeover's (ReturnToMainMenu). Both pause the game.
		/// </summary>
		public static void Setup(GameObject actors, GameObject ui)
		{
			// The player's loans other than the starter loan are counted in the loans' statistic.
			actors.transform.Find("Player").GetComponent<LoansAgent>().loanStat = Asset<Stat>("loanstaken", s => { });
			GameObject screen = Child("Bankruptcy", ui, false);
			screen.AddComponent<RectTransform>();
			BankruptcyUI view = screen.AddComponent<BankruptcyUI>();
			view.loan = Data<LoanInfo>("bankruptcyloan");
			screen.AddComponent<DataBindingStaticRoot>().boundObject = view;
			Label("Title", screen).text = "Bankrupt";
			GameObject offer = Child("LoanOffer", screen), over = Child("GameOver", screen);
			Tools.Leaf<DataBindingToggleLeaf>(Child("GameOverShown", screen), typeof(BankruptcyUI), nameof(BankruptcyUI.gameOver)).enableDisableTarget = over;
			DataBindingToggleLeaf offerShown = Tools.Leaf<DataBindingToggleLeaf>(Child("OfferShown", screen), typeof(BankruptcyUI), nameof(BankruptcyUI.gameOver));
			offerShown.enableDisableTarget = offer;
			offerShown.switchEnableDisable = true;
			Tools.Text(offer, "Amount", typeof(BankruptcyUI), nameof(BankruptcyUI.loanAmount), "loan $M ");
			Tools.Text(offer, "Apr", typeof(BankruptcyUI), nameof(BankruptcyUI.loanApr), "apr % ");
			Tools.Text(offer, "Years", typeof(BankruptcyUI), nameof(BankruptcyUI.loadDuration), "years ");
			UIButton("TakeLoan", offer, view.TakeLoan);
			UIButton("GiveUp", offer, view.GiveUp);
			Label("Message", over).text = "Game over";
			UIButton("ReturnToMainMenu", over, view.ReturnToMainMenu);

			GameObject takeover = Child("HostileTakeover", ui, false);
			takeover.AddComponent<RectTransform>();
			HostileTakeoverPanelViewModel takeoverView = takeover.AddComponent<HostileTakeoverPanelViewModel>();
			Label("Message", takeover).text = "Your company was taken over";
			UIButton("ReturnToMainMenu", takeover, takeoverView.ReturnToMainMenu);

			FullscreenPanelManager panels = ui.GetComponentInChildren<FullscreenPanelManager>(true);
			FieldInfo entries = typeof(FullscreenPanelManager).GetField("_entries", BindingFlags.Instance | BindingFlags.NonPublic);
			entries.SetValue(panels, ((FullscreenPanelManager.FullscreenPanelConfigEntry[])entries.GetValue(panels)).Concat(new[] {
				new FullscreenPanelManager.FullscreenPanelConfigEntry { id = "Bankruptcy", panel = screen.GetComponent<RectTransform>(), pauseGame = true, canCloseWithEscape = false },
				new FullscreenPanelManager.FullscreenPanelConfigEntry { id = takeoverView.fullscreenPanelId, panel = takeover.GetComponent<RectTransform>(), pauseGame = true, canCloseWithEscape = false } }).ToArray());
		}
	}
}
