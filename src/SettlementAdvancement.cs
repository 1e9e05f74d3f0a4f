/*
 * Drives a settlement from one tier to the next through a small state machine: GROW lets the town
 * grow, ACCEPT offers contracts for the next tier's needed products, and DELIVER waits for those
 * contracts and a chosen shop. Public calls and the daily TimeManager tick are forwarded to the
 * current state object, which moves on through ChangeState. Advancing raises the tier, queues the
 * chosen shop plus random extra shops, triggers a completion world event and later plays sound and
 * particles. The state list is built in OnInitialBuildCompleted or restored from a savegame, and
 * the forwarding calls rely on it.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class SettlementAdvancement : SettlementBehaviour, IInitialBuildParticipant, IPostInitialBuildParticipant
	{
		/// <summary>
		/// The three stages; _states holds exactly one state object for each, found by this value.
		/// </summary>
		private enum State
		{
			GROW,
			ACCEPT,
			DELIVER
		}

		/// <summary>
		/// Base for the stage objects. The virtual hooks do nothing by default, so a call that a
		/// stage does not handle is ignored; the shared helpers change the settlement through the
		/// passed context.
		/// </summary>
		[SavegameSpecialSerialized]
		private abstract class AdvanacementStateBase
		{
			public abstract State state { get; }
			public abstract bool canGrow { get; }

			public virtual void Initialize(SettlementAdvancement context)
			{
			}

			public virtual void OnLoadedFromSavegame(SettlementAdvancement context)
			{
			}

			public virtual void StartAdvancement(SettlementAdvancement context)
			{
			}

			public virtual void AcceptAdvancement(SettlementAdvancement context, IActor actor)
			{
			}

			public virtual void UpdateContracts(SettlementAdvancement context)
			{
			}

			public virtual void DayEnd(SettlementAdvancement context, GameDate date)
			{
			}

			public virtual void SelectShop(SettlementAdvancement context, Shop shop)
			{
			}

			public virtual void Cancel(SettlementAdvancement context)
			{
			}

			/// <summary>
			/// Recomputes the candidate shops for the next tier, reusing the existing list; states
			/// call it after loading because _possibleShops is not saved.
			/// </summary>
			protected void SpawnPossibleShops(SettlementAdvancement context)
			{
				context._possibleShops = context.GetPossibleShops(context.settlement.tier.nextTier, context._possibleShops);
			}

			protected void Advance(SettlementAdvancement context)
			{
				// The tier is raised first, so placedShopsCount below is the new tier's.
				context.settlement.tier = context.settlement.tier.nextTier;
				if (context.selectedShop != null)
				{
					context.settlement.buildingQueue.RequestBuilding(context.selectedShop.building, context.settlement.placementContext);
					context._possibleShops.Remove(context.selectedShop);
				}
				else
				{
					Debug.LogError("Trying to advance a town without selecting a shop");
				}

				// The selected shop fills one slot, so placedShopsCount - 1 random candidates
				// follow; for example, a count of 3 queues the selected shop and two random ones,
				// each removed from the list so none repeats.
				for (var i = 0; i < context.settlement.tier.placedShopsCount - 1; i++)
				{
					if (context._possibleShops.Count > 0)
					{
						var randomPrefab = context._possibleShops.RandomItemAndRemove();
						context.settlement.buildingQueue.RequestBuilding(randomPrefab.building, context.settlement.placementContext);
					}
					else
					{
						Debug.LogError("Not enough possible shops to spawn for tier: " + context.settlement.tier.tierName);
					}
				}

				// Completion is reported before the shop fields are reset. The return to GROW
				// comes last, and that entry also invokes onAdvancementUpdated and dispatches the
				// stage event.
				context.OnAdvancementCompleted();
				context._possibleShops.Clear();
				context._selectedShopRef.Clear();
				context._selectedShop = null;
				context.ChangeState(State.GROW);
			}

			/// <summary>
			/// Icons start hidden and take the region's regional building as context; callers
			/// decide visibility.
			/// </summary>
			protected SettlementActionIcon InstantiateIcon(SettlementActionIcon prefab, Settlement settlement, GameObject target)
			{
				var icon = Instantiate(prefab);
				icon.Initialize(target);
				icon.isVisible = false;
				icon.contextBuilding = settlement.region.regionalBuilding;
				return icon;
			}
		}

		private class GrowState : AdvanacementStateBase
		{
			public override State state => State.GROW;
			public override bool canGrow => true;

			public override void StartAdvancement(SettlementAdvancement context)
			{
				// Stays in GROW while the settlement already has a contract or the next tier needs
				// no products; otherwise it opens the ACCEPT stage.
				if (context.settlement.contracts.hasContract || context.settlement.tier.nextTier.neededProducts.Length == 0)
					return;

				context.ChangeState(State.ACCEPT);
			}
		}

		private class AcceptState : AdvanacementStateBase
		{
			private SettlementActionIcon _icon;

			public override State state => State.ACCEPT;
			public override bool canGrow => false;

			/// <summary>
			/// Icons and the candidate list are not saved, so both are rebuilt on load.
			/// </summary>
			public override void OnLoadedFromSavegame(SettlementAdvancement context)
			{
				SpawnAdvancementIcon(context);
				SpawnPossibleShops(context);
			}

			public override void Initialize(SettlementAdvancement context)
			{
				// The local player who holds the region's permit gets no timeout, since MIN_DATE
				// disables the check in DayEnd. For anyone else the range is read as months of 30
				// days, so a roll of 2 sets a deadline 60 days from today.
				var permitOwner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(context.settlement.region);
				if (Player.localPlayer == permitOwner)
				{
					context._timeoutDate = GameDate.MIN_DATE;
				}
				else
				{
					context._timeoutDate = ManagerBehaviour<TimeManager>.instance.today.AddDays(context.timeoutRange.RandomInRange() * 30);
				}

				context._possibleShops = context.GetPossibleShops(context.settlement.tier.nextTier, context._possibleShops);

				// One contract per needed product, each with a random amount from that need's
				// range, aimed at the settlement's contract target and priced with
				// payoutPriceMarkup.
				foreach (var need in context.settlement.tier.nextTier.neededProducts)
				{
					var contract = new AdvancementContract(context.settlement, need.amountRange.RandomInRange(), context.settlement.buildings.contractTarget, need.product, context.payoutPriceMarkup);
					context._contracts.Add(contract);
				}

				SpawnAdvancementIcon(context);
			}

			public override void DayEnd(SettlementAdvancement context, GameDate date)
			{
				// Once the deadline passes without acceptance, a random candidate shop is chosen
				// if none was picked, and the settlement advances anyway.
				if (context._timeoutDate != GameDate.MIN_DATE && context._timeoutDate < date)
				{
					if (context._selectedShop == null)
					{
						context._selectedShop = context.possibleShops.RandomItem().building;
						context._selectedShopRef.Clear();
					}

					Cleanup(context);
					Advance(context);
				}
			}

			private void SpawnAdvancementIcon(SettlementAdvancement context)
			{
				if (context.spawnGrowthIcon && context.growthIconPrefab)
				{
					_icon = InstantiateIcon(context.growthIconPrefab, context.settlement, context.settlement.region.regionalBuilding.gameObject);
					_icon.isVisible = true;
				}
			}

			/// <summary>
			/// Cancelling deprecates the offered contracts and drops the candidates before
			/// returning to GROW.
			/// </summary>
			public override void Cancel(SettlementAdvancement context)
			{
				Cleanup(context);
				context._possibleShops.Clear();
				context.ChangeState(State.GROW);
			}

			private void Cleanup(SettlementAdvancement context)
			{
				if (_icon)
					Destroy(_icon.gameObject);

				foreach (AdvancementContract contract in context._contracts)
				{
					contract.Deprecate();
				}
				context._contracts.Clear();
			}

			/// <summary>
			/// The actor's contracts agent accepts each offered contract; the contracts stay in
			/// _contracts, which DELIVER then tracks.
			/// </summary>
			public override void AcceptAdvancement(SettlementAdvancement context, IActor actor)
			{
				foreach (var contract in context._contracts)
				{
					actor.Get<IContractsAgent>().AcceptContract(contract);
				}

				if (_icon)
					Destroy(_icon.gameObject);

				context.ChangeState(State.DELIVER);
			}
		}

		private class DeliverState : AdvanacementStateBase
		{
			/// <summary>
			/// _icons owns every spawned icon so all can be destroyed; _iconMap links contract
			/// icons to their contract so a completed one can be hidden.
			/// </summary>
			private readonly List<SettlementActionIcon> _icons = new List<SettlementActionIcon>();
			private readonly Dictionary<Contract, SettlementActionIcon> _iconMap = new Dictionary<Contract, SettlementActionIcon>();

			public override State state => State.DELIVER;
			public override bool canGrow => false;

			public override void OnLoadedFromSavegame(SettlementAdvancement context)
			{
				SpawnIcons(context);
				SpawnPossibleShops(context);
			}

			/// <summary>
			/// DELIVER keeps the _timeoutDate set when ACCEPT was entered, so the same deadline
			/// carries over.
			/// </summary>
			public override void Initialize(SettlementAdvancement context)
			{
				SpawnIcons(context);
			}

			public override void DayEnd(SettlementAdvancement context, GameDate date)
			{
				if (context._timeoutDate != GameDate.MIN_DATE && context._timeoutDate < date)
				{
					if (context._selectedShop == null)
					{
						context._selectedShop = context.possibleShops.RandomItem().building;
						context._selectedShopRef.Clear();
					}

					Cleanup(context);
					Advance(context);
				}
			}

			public override void UpdateContracts(SettlementAdvancement context)
			{
				// Walks backwards so RemoveAt does not skip the element after a removed contract.
				for (int i = context._contracts.Count - 1; i >= 0; i--)
				{
					var contract = context._contracts[i];
					if (contract.completed)
					{
						if (_iconMap.TryGetValue(contract, out var icon))
							icon.isVisible = false;

						context._contracts.RemoveAt(i);
					}
				}

				// Advancing needs every contract completed and a shop selected; whichever comes
				// last, this method or SelectShop, triggers it.
				if (context._contracts.Count == 0 && context._selectedShop != null)
				{
					Cleanup(context);
					Advance(context);
				}
			}

			public override void SelectShop(SettlementAdvancement context, Shop shop)
			{
				// _selectedShopRef is cleared whenever _selectedShop changes, so selectedShop
				// resolves the Shop component of the new building.
				context._selectedShop = shop.building;
				context._selectedShopRef.Clear();

				if (context._contracts.Count == 0 && context._selectedShop != null)
				{
					Cleanup(context);
					Advance(context);
				}
			}

			public override void Cancel(SettlementAdvancement context)
			{
				Cleanup(context);
				context.ChangeState(State.GROW);
			}

			/// <summary>
			/// This is a bit clunky because it's a mid-development change. The contract-icon pairs really ought to be
			/// in a manager of their own.
			/// </summary>
			private void Cleanup(SettlementAdvancement context)
			{
				// Deprecates any remaining contracts, destroys every icon including the growth
				// icon, and empties all three collections.
				foreach (AdvancementContract contract in context.contracts)
				{
					contract.Deprecate();
				}
				_iconMap.Clear();

				foreach (SettlementActionIcon icon in _icons)
				{
					Destroy(icon.gameObject);
				}
				_icons.Clear();

				context._contracts.Clear();
			}

			private void SpawnIcons(SettlementAdvancement context)
			{
				// Contract icons need both a contract target and a prefab; each one shows its
				// contract's product.
				if (context.spawnContractIcons)
				{
					ContractsTarget contractsTarget = context.settlement.buildings.contractTarget;
					if (contractsTarget && context.contractIconPrefab)
					{
						foreach (AdvancementContract contract in context.contracts)
						{
							SpawnIcon(context, context.contractIconPrefab, contractsTarget.gameObject, contract);
						}
					}
				}

				// The growth icon has no contract, so it is tracked in _icons only.
				if (context.spawnGrowthIcon && context.growthIconPrefab)
				{
					Building regionalBuilding = context.settlement.region.regionalBuilding;
					SpawnIcon(context, context.growthIconPrefab, regionalBuilding.gameObject);
				}
			}

			private void SpawnIcon(SettlementAdvancement context, SettlementActionIcon iconPrefab, GameObject iconTarget, AdvancementContract contract = null)
			{
				var icon = InstantiateIcon(iconPrefab, context.settlement, iconTarget);
				icon.isVisible = true;
				_icons.Add(icon);

				if (contract != null)
				{
					_iconMap[contract] = icon;
					icon.ShowIcon(contract.product);
				}
			}
		}

		public float payoutPriceMarkup;
		public RangedInt timeoutRange;

		public bool spawnContractIcons = true;
		public SettlementActionIcon contractIconPrefab;
		[SerializeField]
		private bool _spawnGrowthIcon = true;
		public SettlementActionIcon growthIconPrefab;
		/// <summary>
		/// Viewport rectangle for the early fx trigger; the default spans x from 0.2 to 0.8 and y
		/// from 0.1 to 0.9.
		/// </summary>
		public Rect townCenterWithinScreenThreshold = new Rect(0.2f, 0.1f, 0.6f, 0.8f);

		public int fxDelayInDays = 30; // Delay of TOWN_GROWTH world event and growth fx
		public ParticleSystem completedParticleSystem;
		public AudioEvent completedAudioEvent;
		[GameDataObjectProperty(typeof(StaticWorldEventData))]
		public StaticWorldEventData completedWorldEvent;

		/// <summary>
		/// Only the chosen building is saved; the Shop component is looked up lazily through
		/// _selectedShopRef.
		/// </summary>
		[SavegameSerialized(isGameDataEntity = true)]
		private Building _selectedShop;
		private LazyComponentRef<Shop> _selectedShopRef;

		/// <summary>
		/// Not saved; the states rebuild it in OnLoadedFromSavegame.
		/// </summary>
		private List<Shop> _possibleShops = new List<Shop>();

		[SavegameSerialized]
		private List<AdvanacementStateBase> _states = new List<AdvanacementStateBase>();
		[SavegameSerialized]
		private AdvanacementStateBase _currrentState;

		[SavegameSerialized]
		private List<AdvancementContract> _contracts = new List<AdvancementContract>();
		[SavegameSerialized]
		private GameDate _timeoutDate = GameDate.MIN_DATE;
		/// <summary>
		/// Day-end countdown to the completion fx; -1 means none is pending.
		/// </summary>
		[SavegameSerialized]
		private int _daysBeforeCompletionFx = -1;
		private bool _worldReady;
		/// <summary>
		/// The growth icon shows only when the local player holds the region's permit.
		/// </summary>
		public bool spawnGrowthIcon => _spawnGrowthIcon && ReferenceEquals(ManagerBehaviour<PermitManager>.instance.GetPermitOwner(settlement.region), Player.localPlayer);

		public bool canGrow => _currrentState.canGrow;

		public bool canAdvance => !settlement.isDead && settlement.tier.nextTier != null;

		public event Action<SettlementAdvancement> onAdvancementUpdated;

		public event Action<SettlementAdvancement> onAdvancementCompleted;

		public IReadOnlyList<AdvancementContract> contracts => _contracts;

		public List<Shop> possibleShops => _possibleShops;

		/// <summary>
		/// Null when no building is selected; otherwise the cached Shop component of that building.
		/// </summary>
		public Shop selectedShop => !ReferenceEquals(_selectedShop, null) ? _selectedShopRef.Get(_selectedShop) : null;

		public bool isAdvancing => _currrentState.state == State.DELIVER;
		public bool canAccept => _currrentState.state == State.ACCEPT;

		/// <summary>
		/// Starts from the settlement type's shops for the tier. Walking backwards, it removes each
		/// shop whose building is already in the settlement or already requested in its building
		/// queue.
		/// </summary>
		private List<Shop> GetPossibleShops(SettlementTier tier, List<Shop> preAlloc = null)
		{
			var shops = settlement.type.GetShops(tier, preAlloc);
			for (var i = shops.Count - 1; i >= 0; i--)
			{
				var shop = shops[i];
				var shopBuilding = shop.building;
				if (settlement.buildings.Filter(shopBuilding).Count > 0 ||
				    settlement.buildingQueue.HasRequestForBuilding(shopBuilding))
				{
					shops.RemoveAt(i);
				}
			}

			return shops;
		}

		/// <summary>
		/// StartAdvancement may move GROW to ACCEPT first, so an actor passed here accepts at once;
		/// if the state stays GROW, the accept call does nothing.
		/// </summary>
		public void StartAdvancement([CanBeNull] IActor actor = null)
		{
			_currrentState.StartAdvancement(this);
			if (actor != null)
			{
				_currrentState.AcceptAdvancement(this, actor);
			}
		}

		public void CancelAdvancement()
		{
			_currrentState.Cancel(this);
		}

		public void UpdateContracts()
		{
			_currrentState.UpdateContracts(this);
			onAdvancementUpdated?.Invoke(this);
		}

		public void AcceptAdvancement(IActor actor)
		{
			_currrentState.AcceptAdvancement(this, actor);
		}


		public void SelectShop(Shop shop)
		{
			_currrentState.SelectShop(this, shop);
		}

		public int priority => 200;
		/// <summary>
		/// Queues starting shops for each tier up to the current one, stopping at the first tier
		/// with a higher id, with up to placedShopsCount random candidates per tier. The pooled
		/// list is reused across tiers and returned at the end.
		/// </summary>
		public void PerformInitialBuild(ActorBuildingQueue buildingQueue)
		{
			var listPool = ListPool<Shop>.Get();
			foreach (SettlementTier tier in SettlementTier.sortedTiers)
			{
				if (tier.tierId > settlement.tier.tierId)
				{
					break;
				}
				listPool = GetPossibleShops(tier, listPool);
				for (int i = 0; i < tier.placedShopsCount; i++)
				{
					if (listPool.Count == 0)
						break;

					Shop prefab = listPool.RandomItemAndRemove();
					settlement.buildingQueue.RequestBuilding(prefab.building, settlement.placementContext);
				}
			}
			ListPool<Shop>.Return(listPool);
		}

		public void OnInitialBuildCompleted()
		{
			// States start fresh after the initial build, with GROW (index 0) as the current one.
			_states = new List<AdvanacementStateBase>();
			_states.Add(new GrowState());
			_states.Add(new DeliverState());
			_states.Add(new AcceptState());
			_currrentState = _states[0];
			_currrentState.Initialize(this);
		}

		private void DayEnd(GameDate gameDate)
		{
			_currrentState.DayEnd(this, gameDate);

			// Accelerated day end update after completion
			if (_daysBeforeCompletionFx > 0)
			{
				// The fx fires at the latest when this count reaches 0, for example after 30 day
				// ends with the default delay; Update may fire it sooner.
				_daysBeforeCompletionFx--;
				if (_daysBeforeCompletionFx == 0)
				{
					SpawnFx();
				}
			}
		}

		private void ChangeState(State state)
		{
			// Every entry into a state runs its Initialize, so each entry into ACCEPT creates new
			// contracts; the event reports started only for ACCEPT.
			_currrentState = _states.Find(s => s.state == state);
			_currrentState.Initialize(this);
			onAdvancementUpdated?.Invoke(this);
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new SettlementAdvancementStageStartEvent(settlement, state == State.ACCEPT));
		}

		public override void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			base.OnWorldBecameReady(isLoadedFromSavegame);
			// DayEnd is subscribed here and removed again in OnDestroy.
			ManagerBehaviour<TimeManager>.instance.onDayEnd += DayEnd;
			if (isLoadedFromSavegame)
			{
				// Saved states rebuild the parts they do not store.
				_currrentState.OnLoadedFromSavegame(this);
			}

			_worldReady = true;
		}

		private void OnAdvancementCompleted()
		{
			EndCurrentCompletionWorldEvent();

			// The permanent, forced completion event goes to the local player only when that
			// player holds the region's permit. Any previous one for this region is ended first,
			// so they do not stack.
			var owner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(settlement.region);
			if (ReferenceEquals(owner, Player.localPlayer))
			{
				var creationParams = WorldEventCreationParams.GetFromPool();
				creationParams.region = settlement.region;
				creationParams.permanent = true;
				creationParams.forceEvent = true;
				ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(completedWorldEvent, Player.localPlayer.worldEvents, creationParams);
			}

			// Starting the countdown makes Update check the camera each frame; with a delay of 0,
			// neither the countdown nor Update fires the fx.
			_daysBeforeCompletionFx = fxDelayInDays;
			onAdvancementCompleted?.Invoke(this);
		}

		private void SpawnFx()
		{
			// Playing the fx also ends the completion world event for this region.
			EndCurrentCompletionWorldEvent();

			var building = settlement.region.regionalBuilding;
			if (building)
			{
				if (completedAudioEvent)
				{
					SoundManager.Instance.PlayOneShot(completedAudioEvent, building.transform.position, GameOptions.soundEffectsValue);
				}
				if (completedParticleSystem)
				{
					Instantiate(completedParticleSystem, building.transform.position, completedParticleSystem.transform.localRotation);
				}
			}
			// Resetting to -1 stops both the countdown and the Update check, so the fx plays once
			// per advancement.
			_daysBeforeCompletionFx = -1;
		}

		private void EndCurrentCompletionWorldEvent()
		{
			// Looks up the owner holding the full permit; with no owner there is nothing to end.
			var owner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(settlement.region, ManagerBehaviour<PermitManager>.instance.fullPermit);
			if (owner == null)
				return;

			owner.worldEvents?.EndAllWithCondition(x => x.data == completedWorldEvent && x.region == settlement.region);
		}

		private void OnDestroy()
		{
			if (ManagerBehaviour<TimeManager>.instance)
			{
				ManagerBehaviour<TimeManager>.instance.onDayEnd -= DayEnd;
			}
		}

		private void Update()
		{
			// _worldReady keeps the camera check off until the world is ready.
			if (_worldReady && _daysBeforeCompletionFx > 0)
			{
				SpawnFxIfLookingAtTownCenter();
			}
		}

		private void SpawnFxIfLookingAtTownCenter()
		{
			var building = settlement.region.regionalBuilding;
			// Viewport coordinates run from 0 to 1 across the screen, and the comparisons are
			// strict, so a point exactly on the rectangle's edge does not count.
			var screenPos = ManagerBehaviour<CameraManager>.instance.targetCamera.WorldToViewportPoint(building.transform.position);

			if (screenPos.x > townCenterWithinScreenThreshold.xMin && screenPos.x < townCenterWithinScreenThreshold.xMax &&
			    screenPos.y > townCenterWithinScreenThreshold.yMin && screenPos.y < townCenterWithinScreenThreshold.yMax)
			{
				SpawnFx();
			}
		}
	}

	/// <summary>
	/// Fired when an action that opens up a settlement advancement begins or ends. Started is true when the state changes
	/// to ACCEPT and false when it changes to any other state.
	/// </summary>
	public struct SettlementAdvancementStageStartEvent
	{
		public readonly Settlement settlement;
		public readonly bool started;

		public SettlementAdvancementStageStartEvent(Settlement settlement, bool started)
		{
			this.settlement = settlement;
			this.started = started;
		}
	}
}
