/*
 * Tracks one company's share bundles, prices them from the company value, and sells them to other
 * actors. When the world becomes ready, a new game or a save with no bundles gets bundleCount
 * equal bundles, all owned by the company itself. PurchaseBundle checks its preconditions, moves
 * the price from the purchaser to the company, and records the new owner. If one competitor then
 * holds every bundle, the company is taken over and killed; otherwise the local player may be
 * notified. The query helpers append matching bundles to a list the caller passes in, or to a
 * pooled list when none is given.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class CompanySharesAgent : ActorComponent
	{
		[SavegameSerialized]
		protected List<CompanyShareBundle> _bundles = new List<CompanyShareBundle>();

		[GameDataObjectProperty(typeof(MoneyBillCategory))]
		public MoneyBillCategory bundlePurchaseBillCategory;

		[GameDataObjectProperty(typeof(StaticWorldEventData))]
		public StaticWorldEventData shareBundleAcquiredEvent;

		/// <summary>
		/// Number of equal bundles created. With 10, each bundle has size 0.1 of the company.
		/// </summary>
		public int bundleCount = 10;

		/// <summary>
		/// Wraps the live list in a new ReadOnlyList on every access.
		/// </summary>
		public ReadOnlyList<CompanyShareBundle> bundles => new ReadOnlyList<CompanyShareBundle>(_bundles);

		public float GetCompanyValue()
		{
			return this.actor.Get<CompanyStats>().ComputeCompanyValue();
		}

		public int GetBundlePrice(CompanyShareBundle bundle)
		{
			// The price is the bundle's fraction times the current company value, rounded to an
			// int. For example, size 0.1 at a value of 125,000 gives 12,500.
			return Mathf.RoundToInt(bundle.size * this.GetCompanyValue());
		}

		public int CountBundlesOwnedByCompetition()
		{
			int count = 0;
			foreach (CompanyShareBundle bundle in _bundles)
			{
				// Any owner other than this company counts as competition, so the result is the
				// number of bundles already sold.
				if (!object.ReferenceEquals(bundle.owner, (object)this.actor))
				{
					count++;
				}
			}
			return count;
		}

		public List<CompanyShareBundle> GetBundlesOwnedByCompetition(List<CompanyShareBundle> preAlloc = null)
		{
			// Results are appended to preAlloc without clearing it, so entries already in the list
			// are kept.
			ListPool<CompanyShareBundle>.GetIfNull(ref preAlloc);
			foreach (CompanyShareBundle bundle in bundles)
			{
				if (!object.ReferenceEquals(bundle.owner, (object)this.actor))
				{
					preAlloc.Add(bundle);
				}
			}
			return preAlloc;
		}

		/// <summary>
		/// Reverse view: walks the given company's bundles and keeps those whose owner is this
		/// agent's actor, which is this actor's stake in that company.
		/// </summary>
		public List<CompanyShareBundle> GetOwnedBundles(IPlayer company, List<CompanyShareBundle> preAlloc = null)
		{
			ListPool<CompanyShareBundle>.GetIfNull(ref preAlloc);
			foreach (CompanyShareBundle bundle in company.Get<CompanySharesAgent>().bundles)
			{
				if (object.ReferenceEquals(bundle.owner, (object)this.actor))
				{
					preAlloc.Add(bundle);
				}
			}
			return preAlloc;
		}

		/// <summary>
		/// Covers the local player and every AI player, including this actor's own company, so
		/// bundles it still holds in itself are included.
		/// </summary>
		public List<CompanyShareBundle> GetOwnedBundles(List<CompanyShareBundle> preAlloc = null)
		{
			ListPool<CompanyShareBundle>.GetIfNull(ref preAlloc);
			GetOwnedBundles(Player.localPlayer, preAlloc);
			foreach (AiPlayer aiPlayer in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
			{
				GetOwnedBundles(aiPlayer, preAlloc);
			}
			return preAlloc;
		}

		/// <summary>
		/// Same gathering, but skips this actor's own company, leaving only its stakes in other
		/// companies.
		/// </summary>
		public List<CompanyShareBundle> GetOwnedBundlesExcludingMyCompany(List<CompanyShareBundle> preAlloc = null)
		{
			ListPool<CompanyShareBundle>.GetIfNull(ref preAlloc);
			if (!object.ReferenceEquals(this.actor, (object)Player.localPlayer))
			{
				GetOwnedBundles(Player.localPlayer, preAlloc);
			}
			foreach (AiPlayer aiPlayer in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
			{
				if (!object.ReferenceEquals(this.actor, aiPlayer))
				{
					GetOwnedBundles(aiPlayer, preAlloc);
				}
			}
			return preAlloc;
		}

		public void PurchaseBundle(IActor purchaser, CompanyShareBundle bundle)
		{
			// A purchase needs a built HQ, because a takeover demolishes the hq.
			if (!((IPlayer)bundle.company).hqBuilt)
			{
				Debug.LogError((object)"Attempted to purchase bundle for company with no hq!");
				return;
			}
			// Only the agent of the bundle's company may sell it, since the payment goes to
			// this.actor.
			if (!object.ReferenceEquals(bundle.company, (object)this.actor))
			{
				Debug.LogError((object)"Attempted to purchase bundle for another company!");
				return;
			}
			if (object.ReferenceEquals(bundle.owner, purchaser))
			{
				Debug.LogError((object)string.Format("{0} attempted to purchase a bundle it already owns!", (object)purchaser.actorName));
				return;
			}
			int bundlePrice = GetBundlePrice(bundle);
			// Every rejection returns before any money or ownership changes.
			if (!purchaser.money.CanPayWithoutGoingNegative(bundlePrice))
			{
				Debug.LogError((object)string.Format("{0} attempted to purchase a bundle it cannot afford!", (object)purchaser.actorName));
				return;
			}
			// The price goes to the company itself, not to the bundle's previous owner.
			ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(purchaser.money, this.actor.money, bundlePrice, bundlePurchaseBillCategory, null);
			bundle.owner = purchaser;
			Debug.Log((object)string.Format("{0} purchased a share bundle of {1} for {2}.", purchaser.actorName, this.actor.actorName, bundlePrice));
			// This check runs after the owner is updated, so the bundle just bought counts toward
			// the takeover.
			if (AllBundlesOwnedBySameCompetitor())
			{
				TransferCompanyOwnership(purchaser);
			}
			else
			{
				NotifyLocalPlayer(bundle);
			}
		}

		private void NotifyLocalPlayer(CompanyShareBundle bundle)
		{
			// Fires only when the local player's company loses a bundle to someone else. Earlier
			// instances of this event are ended first, so only one is shown.
			if (!(shareBundleAcquiredEvent == null) && object.ReferenceEquals(bundle.company, Player.localPlayer) && !object.ReferenceEquals(bundle.owner, (object)Player.localPlayer))
			{
				Player.localPlayer.worldEvents.EndAllWithCondition((WorldEventBase e) => e.data == shareBundleAcquiredEvent);
				WorldEventCreationParams fromPool = WorldEventCreationParams.GetFromPool();
				fromPool.forceEvent = true;
				ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(shareBundleAcquiredEvent, Player.localPlayer.worldEvents, fromPool);
			}
		}

		/// <summary>
		/// Takes the first bundle's owner as the reference. It fails if any bundle is held by the
		/// company itself or by a different owner. An empty list returns true.
		/// </summary>
		private bool AllBundlesOwnedBySameCompetitor()
		{
			IActor actor = null;
			foreach (CompanyShareBundle bundle in _bundles)
			{
				if (actor == null)
				{
					actor = bundle.owner;
				}
				if (object.ReferenceEquals(bundle.owner, (object)this.actor) || !object.ReferenceEquals(bundle.owner, actor))
				{
					return false;
				}
			}
			return true;
		}

		private void TransferCompanyOwnership(IActor newOwner)
		{
			IPlayer thisCompany = (IPlayer)this.actor;
			if (!thisCompany.hqBuilt)
			{
				Debug.LogError((object)string.Format("Attempted to kill {0} that didn't build hq yet!", thisCompany));
				return;
			}
			// A relocated HQ is restored before the hq is demolished on behalf of the dying
			// company.
			thisCompany.Get<HqRelocation>()?.RestoreHq();
			List<IDemolishable> list = new List<IDemolishable>();
			list.Add(thisCompany.hq);
			Demolish.All(list, (IActor)(object)thisCompany);
			foreach (Region region in ManagerBehaviour<RegionManager>.instance.regions)
			{
				if (!object.ReferenceEquals(ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region), (object)thisCompany))
				{
					continue;
				}
				// Every region whose permit the dying company holds passes to the new owner.
				RegionPurchaseAgent.TransferRegionOwnership(region, newOwner, 0);
			}
			List<TechTreeUnlock> unlocked = thisCompany.techTree.GetUnlocked();
			foreach (TechTreeUnlock item in unlocked)
			{
				// The new owner gets each technology the dying company had unlocked.
				newOwner.techTree.research.CompleteResearch(item);
			}
			// The unlocked list goes back to the pool here, so it must not be used after this
			// line.
			ListPool<TechTreeUnlock>.Return(unlocked);
			// Stakes the dying company held in other players are re-pointed to the new owner, so
			// no bundle stays owned by the killed actor.
			foreach (IActor actor in ManagerBehaviour<ActorManager>.instance.actors)
			{
				if (actor is IPlayer { } player && !object.ReferenceEquals(player, (object)thisCompany))
				{
					foreach (CompanyShareBundle bundle in ((IActor)player).Get<CompanySharesAgent>().bundles)
					{
						if (object.ReferenceEquals(bundle.owner, (object)thisCompany))
						{
							bundle.owner = newOwner;
						}
					}
				}
			}
			// HostileTakeoverPanelViewModel receives this event and opens its panel when the
			// taken-over company is the local player.
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new HostileTakeoverEvent(thisCompany, newOwner));
			thisCompany.Kill();
			Debug.Log((object)string.Format("Ownership of {0} was transferred to {1}.", thisCompany.actorName, newOwner.actorName));
		}

		public override void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			base.OnWorldBecameReady(isLoadedFromSavegame);
			// Bundles loaded from a save are kept. New worlds, and saves without bundles, get a
			// fresh set.
			if (!isLoadedFromSavegame || _bundles.Count == 0)
			{
				if (isLoadedFromSavegame && _bundles.Count == 0)
				{
					Debug.LogWarning((object)"No stocks bundles found in the savegame!If updating from an older savegame version (< 112) this can be considered normal.");
				}
				// Each size is 1/bundleCount, so the sizes add up to 1. With bundleCount 0 the
				// loop adds nothing.
				float size = 1f / (float)bundleCount;
				for (int i = 0; i < bundleCount; i++)
				{
					_bundles.Add(new CompanyShareBundle(size, this.actor));
				}
			}
		}
	}
}
