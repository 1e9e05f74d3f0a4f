/*
 * Tracks the world events running on one actor, kept as a set of static events and a set of
 * dynamic events. A static event applies its effects when it is activated and reverses its
 * long-term modifiers when it ends. A dynamic event is started when it is activated and applies
 * its effects when it ends. ActivateEvent drops a static event that is already running and ends
 * its opposites before adding it. A fine becomes a loan tied to the event's data, and repaying
 * that loan ends the event. For saving, both sets are copied into serialized lists and rebuilt
 * after loading, and dynamic events are restarted once the world is ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class WorldEventAgent : ActorComponent, IWorldEventAgent
	{
		/// <summary>
		/// Membership uses the events' own equality, so HasEvent, Add and Remove all rely on it.
		/// </summary>
		private readonly HashSet<StaticWorldEvent> _activeStaticEvents = new HashSet<StaticWorldEvent>();
		private readonly HashSet<DynamicWorldEvent> _activeDynamicEvents = new HashSet<DynamicWorldEvent>();

		public int maxDynamicEvents = 3;

		[GameDataObjectProperty(typeof(MoneyBillCategory))]
		public MoneyBillCategory moneyTransfersBillCategory;

		[GameDataObjectProperty(typeof(LoanInfo))]
		public LoanInfo fineLoanInfo;

		/// <summary>
		/// Filled by OnSavegameSerialize and read by AfterSavegameLoad, which sets it back to null.
		/// </summary>
		[SavegameSerialized] 
        IList<SerializedWorldEvent> _serializedStaticEvents;
        [SavegameSerialized] 
        IList<SerializedWorldEvent> _serializedDynamicEvents;
		[Obsolete("Events are now saved into static and dynamic events.")]
		IList<SerializedWorldEvent> _serializedEvents;

		/// <summary>
		/// Raised after an event has been added and its start work has been done.
		/// </summary>
		public event Action<WorldEventBase> eventActivated;
		/// <summary>
		/// Raised after removal, but before a static event is recycled or a dynamic event applies
		/// its effects.
		/// </summary>
		public event Action<WorldEventBase> eventEnded;

		/// <summary>
		/// Looked up from the actor on every use, not cached.
		/// </summary>
		private IActorModifiers modifiers => actor.Get<IActorModifiers>();

		/// <summary>
		/// True while the active dynamic count is at most maxDynamicEvents; with the default of 3,
		/// counts 0 to 3 all give true.
		/// </summary>
		public bool canAcceptEvents => _activeDynamicEvents.Count <= maxDynamicEvents;

		public void ActivateEvent(WorldEventBase e)
		{
			// Set first, because effects and FromWorldEvent (which reads actor.id) need the owning
			// actor.
			e.actor = actor;
			if (e is StaticWorldEvent staticWorldEvent)
			{
				// One event of a name runs at a time (see StaticWorldEvent.Equals): a second start of a running one is dropped, as
				// the random trigger drops it, so its effect is not applied again with no end.
				if (HasEvent(staticWorldEvent))
				{
					WorldEventCreator.RecycleEvent(staticWorldEvent);
					return;
				}
				// Runs before the add, so this event cannot match its own opposite list.
				CancelOpposite(staticWorldEvent.GetData<StaticWorldEventData>());
				_activeStaticEvents.Add(staticWorldEvent);
				ApplyEventEffect(staticWorldEvent);
			}
			else if (e is DynamicWorldEvent dynamicWorldEvent)
			{
				// Dynamic events are started and then added; if an equal event is already in the
				// set, Add leaves the set unchanged.
				dynamicWorldEvent.StartEvent();
				_activeDynamicEvents.Add(dynamicWorldEvent);
			}

			Debug.Log($"Event '{e.data.eventName}' for actor {actor} activated.");
			eventActivated?.Invoke(e);
			// The global dispatcher is notified in addition to local eventActivated subscribers.
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new WorldEventActivatedEvent(e, this));
		}

		private void CancelOpposite(StaticWorldEventData e)
		{
			// Checks every active event, static or dynamic, against the static data of the event
			// being started.
			EndAllWithCondition(x => e.opposite.Contains(x.GetData<StaticWorldEventData>()));
		}

		public IEnumerable<StaticWorldEvent> GetActiveStaticEvents()
		{
			// Returns the live set, not a copy, so ending events while a caller enumerates it
			// throws.
			return _activeStaticEvents;
		}

		public IEnumerable<DynamicWorldEvent> GetActiveDynamicEvents()
		{
			return _activeDynamicEvents;
		}

		public bool HasEvent(WorldEventBase worldEvent)
		{
			// Any running static event that is equal to this one counts as a match.
			if (worldEvent is StaticWorldEvent staticWorldEvent) return _activeStaticEvents.Contains(staticWorldEvent);
			if (worldEvent is DynamicWorldEvent dynamicWorldEvent) return _activeDynamicEvents.Contains(dynamicWorldEvent);
			return false;
		}

		public void EndEvent(WorldEventBase e)
		{
			Debug.Log($"Event '{e.data.eventName}' for actor {actor} ended.");
			if (e is StaticWorldEvent staticWorldEvent)
			{
				// Effects are reversed while the event is still in the set; it is then removed,
				// announced and handed to RecycleEvent, so callers must not use it afterwards.
				RemoveEventEffect(staticWorldEvent);
				_activeStaticEvents.Remove(staticWorldEvent);
				eventEnded?.Invoke(e);

				WorldEventCreator.RecycleEvent(staticWorldEvent);
			}
			else if (e is DynamicWorldEvent dynamicWorldEvent)
			{
				_activeDynamicEvents.Remove(dynamicWorldEvent);
				eventEnded?.Invoke(e);

				// A dynamic event applies its effects only here, after its removal and after
				// eventEnded has been raised.
				dynamicWorldEvent.ApplyEventEffects();
			}
		}

		private void RemoveEventEffect(StaticWorldEvent e)
		{
			try
			{
				// Only long-term modifiers are reversed; one-time effects such as fines and grants
				// stay in place.
				foreach (WorldEventEffect effect in e.effects)
				{
					var option = effect.data.whenToApply;
					switch(option)
					{
						case WorldEventEffectApplyOption.LongTermModifier:
							// Passes the negated fraction: a modifier of 20 was applied as 0.2 and
							// is passed here as -0.2.
							modifiers.ApplyWorldEventEffect(effect, -0.01f * effect.modifier);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				// An exception skips the event's remaining effects, but EndEvent still removes the
				// event.
				Debug.LogException(ex);
			}
		}

		public void EndAllWithCondition(Predicate<WorldEventBase> condition)
		{
			// Matches are collected first and ended afterwards, because EndEvent removes entries
			// from the sets being enumerated.
			List<WorldEventBase> delayedToEndWorldEvents = ListPool<WorldEventBase>.Get();

			foreach (StaticWorldEvent staticWorldEvent in _activeStaticEvents)
			{
				if (condition(staticWorldEvent)) delayedToEndWorldEvents.Add(staticWorldEvent);
			}

			foreach (DynamicWorldEvent dynamicWorldEvent in _activeDynamicEvents)
			{
				if (condition(dynamicWorldEvent)) delayedToEndWorldEvents.Add(dynamicWorldEvent);
			}

			foreach (WorldEventBase worldEvent in delayedToEndWorldEvents)
			{
				EndEvent(worldEvent);
			}

			ListPool<WorldEventBase>.Return(delayedToEndWorldEvents);
		}

		/// <summary>
		/// When isLoadingSavegame is true, long-term modifiers are applied but one-time effects are
		/// skipped, so fines and grants are not paid again.
		/// </summary>
		public void ApplyEventEffect(StaticWorldEvent e, bool isLoadingSavegame = false)
		{
			try
			{
				foreach (WorldEventEffect effect in e.effects)
				{
					var option = effect.data.whenToApply;
					switch (option)
					{
						case WorldEventEffectApplyOption.LongTermModifier:
							// A modifier of 20 is passed as 0.2, the same amount that
							// RemoveEventEffect later subtracts.
							modifiers.ApplyWorldEventEffect(effect, 0.01f * effect.modifier);
							break;
						case WorldEventEffectApplyOption.OneTime:
							if (!isLoadingSavegame)
							{
								ApplyOneTimeEffect(e, effect);
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		private void ApplyOneTimeEffect(StaticWorldEvent e, WorldEventEffect effect)
		{
			var effectData = effect.data;
				
				// Effect types not listed here do nothing.
				switch (effectData.type)
				{
					case WorldEventEffectType.Fine:
						ApplyFine(e, effect);
						break;
					case WorldEventEffectType.Grant:
						ApplyGrant(effect);
						break;
					case WorldEventEffectType.LoanIntereset:
						ApplyLoanInterestModifier(effect);
						break;
					case WorldEventEffectType.Population:
						ApplyPopulationModifier(effect);
						break;
				}
		}

		public float GetFineOrGrantMoneyAmountAfterModifier(WorldEventEffect effect)
		{
			// For example, moneyAmount 1000 with a prices difficulty of 0.25 gives 1250.
			return effect.data.moneyAmount * (1 + ManagerBehaviour<GameParametersManager>.instance.difficulty.prices);
		}

		private void ApplyFine(StaticWorldEvent e, WorldEventEffect effect)
		{
			var loansAgent = Player.localPlayer.loans;
			// Integer division: a duration of 90 gives 3, and any duration under 30 gives 0.
			var years = e.duration / 30;

			// The fine is a loan from the state that carries this event's data, so repaying it
			// ends the event through OnLoanRepaid.
			loansAgent.AddLoan(State.instance, fineLoanInfo,
				GetFineOrGrantMoneyAmountAfterModifier(effect),
				fineLoanInfo.apr, years, e.GetData<StaticWorldEventData>());
		}

		private void ApplyGrant(WorldEventEffect effect)
		{
			// The grant is a transfer from the state to the local player.
			ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(State.instance.Get<IMoneyAgent>(), Player.localPlayer.Get<IMoneyAgent>(),
				GetFineOrGrantMoneyAmountAfterModifier(effect), moneyTransfersBillCategory);
		}

		private void ApplyPopulationModifier(WorldEventEffect effect)
		{
			// A null region applies the change to every region; otherwise only the effect's region
			// is changed.
			IEnumerable<Region> regions = effect.region == null
				? ManagerBehaviour<RegionManager>.instance.regions
				: new List<Region> { effect.region };

			foreach (Region region in regions)
			{
				// For example, modifier 10, multiplier 1 and population 1234 give 123.4, which
				// floors to 123, while -123.4 floors to -124.
				float percentage = effect.modifier * effect.modifierMultiplier * 0.01f;
				int populationDelta = Mathf.FloorToInt(percentage * region.settlement.population);
				region.settlement.growth.ChangePopulation(populationDelta);
			}
		}

		private void ApplyLoanInterestModifier(WorldEventEffect effect)
		{
			List<Loan> loans = Player.localPlayer.loans.loans;
			foreach (Loan loan in loans)
			{
				if (!CanApplyInterestModifierToLoanType(loan.type)) continue;

				// For example, a modifier of -50 halves the rate; at -100 or below the product is
				// zero or negative and the next line clamps it to 0.
				loan.apr *= 1 + 0.01f * effect.modifier;
				loan.apr = Mathf.Max(loan.apr, 0);
			}
		}

		private bool CanApplyInterestModifierToLoanType(LoanType loanType)
		{
			// Only bankruptcy and settlement loans are changed.
			return loanType == LoanType.BANKRUPTCY || loanType == LoanType.SETTLEMENT;
		}

		public void ApplyMonthlyEffect(StaticWorldEvent e, WorldEventEffect effect)
		{
			// Runs the one-time handling on every call, whatever the effect's whenToApply is.
			ApplyOneTimeEffect(e, effect);
		}

		public override void OnActorAwake(IActor actor)
		{
			base.OnActorAwake(actor);
			// Unsubscribed again in OnDestroy.
			this.actor.loans.loanRepaid += OnLoanRepaid;
		}

		private void OnDestroy()
		{
			actor.loans.loanRepaid -= OnLoanRepaid;
		}

		private void OnLoanRepaid(Loan loan)
		{
			// Loans without event data are ignored.
			if (!loan.eventData) return;
			// Ends every active event whose data is the data the repaid loan was created for.
			EndAllWithCondition(e => e.data == loan.eventData);
		}

		#region Debug
		/// <summary>
		/// Enables the Log menu item only in play mode.
		/// </summary>
		[ContextMenu("Log", true)]
		private bool ValidateLog()
		{
			return Application.isPlaying;
		}

		[ContextMenu("Log")]
		private void Log()
		{
			// Only static events are written to the log.
			var builder = new StringBuilder();
			builder.AppendLine($"<color=green>--- {actor.actorName} World Event Log ---</color>");
			foreach (StaticWorldEvent staticWorldEvent in _activeStaticEvents)
			{
				staticWorldEvent.Log(builder);
				builder.AppendLine();
			}

			Debug.Log(builder.ToString());
		}
		#endregion

		#region Savegame

		/// <summary>
		/// Save form of one event: the data asset by name, the duration, the region by GUID, the
		/// owning actor's id and, for static events, each effect.
		/// </summary>
		[Serializable]
		internal class SerializedWorldEvent
		{
			public string eventData;
			public int duration;
			/// <summary>
			/// Private but still set by FromWorldEvent; stays -1 if it is never set.
			/// </summary>
			private int actorId = -1;
			public Guid region;

			public List<SerializedWorldEventEffect> effects = new List<SerializedWorldEventEffect>();

			public DynamicWorldEvent ToDynamicWorldEvent()
			{
				var e = new DynamicWorldEvent();
				// Dynamic events get no effects back; the region and actor are looked up from the
				// saved GUID and id.
				e.Initialize(GameData.instance.GetAsset<DynamicWorldEventData>(eventData), duration,
					GuidMapper.instance.GetObjectByGuid<Region>(region),
					ManagerBehaviour<ActorManager>.instance.GetActor(actorId));

				return e;
			}

			public StaticWorldEvent ToStaticWorldEvent(int difficulty)
			{
				var e = new StaticWorldEvent();
				e.Initialize(GameData.instance.GetAsset<StaticWorldEventData>(eventData), duration, GuidMapper.instance.GetObjectByGuid<Region>(region), ManagerBehaviour<ActorManager>.instance.GetActor(actorId));

				foreach (SerializedWorldEventEffect effect in effects)
				{
					// Effects are rebuilt in their saved order, each from its index in the data
					// for the given difficulty.
					e.effects.Add(effect.ToWorldEventEffect(e, difficulty));
				}

				return e;
			}

			public static SerializedWorldEvent FromWorldEvent(WorldEventBase e)
			{
				// A missing region is saved as Guid.Empty.
				var serializedEvent = new SerializedWorldEvent()
				{
					eventData = e.data.name,
					duration = e.duration,
					region = e.region != null ? GuidMapper.instance.GetGUIDForObject(e.region) : Guid.Empty,
					actorId = e.actor.id
				};

				if (e is StaticWorldEvent staticWorldEvent)
				{
					for (var index = 0; index < staticWorldEvent.effects.Count; index++)
					{
						var effect = staticWorldEvent.effects[index];
						serializedEvent.effects.Add(SerializedWorldEventEffect.FromWorldEventEffect(effect, index));
					}
				}
				
				return serializedEvent;
			}
		}

		[Serializable] internal class SerializedWorldEventEffect
		{
			public int effectIndex;
			public Guid region;
			public List<SavegamePrefabIdentifier> products = new List<SavegamePrefabIdentifier>();
			public List<SavegamePrefabIdentifier> buildings = new List<SavegamePrefabIdentifier>();
			public List<SavegamePrefabIdentifier> recipes = new List<SavegamePrefabIdentifier>();
			public string network;

			public WorldEventEffect ToWorldEventEffect(StaticWorldEvent e, int difficulty)
			{
				Region region = null;
				// Guid.Empty leaves region null, which ApplyPopulationModifier treats as every
				// region.
				if (this.region != Guid.Empty)
				{
					region = ManagerBehaviour<RegionManager>.instance.GetRegionById(this.region);
				}

				var effect = new WorldEventEffect
				{
					data = e.GetData<StaticWorldEventData>().GetDifficulty(difficulty).effects[effectIndex],
					region = region
				};

				// Each saved prefab reference is resolved and cast back to its own type.
				foreach (SavegamePrefabIdentifier product in products)
				{
					effect.products.Add((ProductDefinition)product.GetPrefab());
				}

				foreach (SavegamePrefabIdentifier building in buildings)
				{
					effect.buildings.Add((Building)building.GetPrefab());
				}

				foreach (SavegamePrefabIdentifier recipe in recipes)
				{
					effect.recipes.Add((Recipe)recipe.GetPrefab());
				}

				effect.network = network;

				return effect;
			}

			public static SerializedWorldEventEffect FromWorldEventEffect(WorldEventEffect effect, int effectIndex)
			{
				var serializedEffect = new SerializedWorldEventEffect();
				var regionId = Guid.Empty;
				if (effect.region != null)
				{
					regionId = effect.region.id;
				}

				serializedEffect.effectIndex = effectIndex;
				serializedEffect.region = regionId;

				foreach (ProductDefinition product in effect.products)
				{
					serializedEffect.products.Add(SavegamePrefabIdentifier.Create(product));
				}

				foreach (Building building in effect.buildings)
				{
					serializedEffect.buildings.Add(SavegamePrefabIdentifier.Create(building));
				}

				foreach (Recipe recipe in effect.recipes)
				{
					serializedEffect.recipes.Add(SavegamePrefabIdentifier.Create(recipe));
				}

				serializedEffect.network = effect.network;

				return serializedEffect;
			}
		}

		public void OnSavegameSerialize()
		{
			// Fresh lists are built from the live sets on every save.
			_serializedStaticEvents = new List<SerializedWorldEvent>();
			foreach (StaticWorldEvent staticWorldEvent in _activeStaticEvents)
			{
				_serializedStaticEvents.Add(SerializedWorldEvent.FromWorldEvent(staticWorldEvent));
			}

			_serializedDynamicEvents = new List<SerializedWorldEvent>();
			foreach (DynamicWorldEvent dynamicWorldEvent in _activeDynamicEvents)
			{
                _serializedDynamicEvents.Add(SerializedWorldEvent.FromWorldEvent(dynamicWorldEvent));
			}
		}

		public override void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// Runs whether or not the world was loaded, so events rebuilt from a save are started
			// here.
			foreach (DynamicWorldEvent dynamicWorldEvent in _activeDynamicEvents)
			{
				dynamicWorldEvent.StartEvent();
			}
		}

		public void AfterSavegameLoad()
		{
			foreach (SerializedWorldEvent serializedEvent in _serializedStaticEvents)
			{
				// Static events are rebuilt with the current event difficulty.
				_activeStaticEvents.Add(serializedEvent.ToStaticWorldEvent(ManagerBehaviour<GameParametersManager>.instance.difficulty.eventDifficulty));
			}

			foreach (SerializedWorldEvent serializedWorldEvent in _serializedDynamicEvents)
			{
				_activeDynamicEvents.Add(serializedWorldEvent.ToDynamicWorldEvent());
			}

			// Cleared once the events have been rebuilt.
			_serializedStaticEvents = null;
			_serializedDynamicEvents = null;
		}

		#endregion
	}
}
