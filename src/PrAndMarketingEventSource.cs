/*
 * Settlement component that holds at most one stored event, the actor it targets, and a day
 * countdown. ActivateEvent applies the event, raises the activation callback and notifies the
 * local player. The day-end tick reverts the event and clears it once the countdown reaches zero.
 * Once the tech tree is initialized, it reapplies a loaded event's load-flagged effects and only
 * then subscribes to day ends, so countdown ticks start after effects are restored.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class PrAndMarketingEventSource : SettlementBehaviour
	{
		public NotificationSpecification notificationSpecification;
		[SavegameSerialized]
		private PrAndMarketingEvent _activeEvent;
		[SavegameSerialized]
		private IActor _targetedActor;
		[SavegameSerialized]
		private int _daysToEventConclusion;

		public PrAndMarketingEvent activeEvent => this._activeEvent;
		public bool hasEvent => this.activeEvent != null;
		public IActor targetedActor => this._targetedActor;
		public int daysToEventConclusion => this._daysToEventConclusion;

		public event Action<PrAndMarketingEvent, Settlement, IActor> onEventActivatedEvent;
		public event Action<PrAndMarketingEvent, Settlement, IActor> onEventDeactivatedEvent;

		public void ActivateEvent(PrAndMarketingEvent activeEvent, IActor targetedActor)
		{
			// Throws if an event is already stored. The manager skips settlements whose source
			// reports hasEvent.
			if (this._activeEvent != null)
			{
				throw new InvalidOperationException();
			}
			// An event whose duration is zero or less is still applied and announced, but is not
			// stored. It is then never reverted and does not block later events.
			if (activeEvent.duration > 0)
			{
				this._activeEvent = activeEvent;
				this._targetedActor = targetedActor;
				// Each duration unit is 30 day-end ticks, e.g. duration 3 gives 90.
				this._daysToEventConclusion = 30 * this._activeEvent.duration;
			}
			activeEvent.Apply(this.settlement, targetedActor, false);
			Action<PrAndMarketingEvent, Settlement, IActor> action = this.onEventActivatedEvent;
			if (action != null)
			{
				action(activeEvent, this.settlement, targetedActor);
			}
			// Notifies only when the targeted actor is the local player, using the event's cached
			// description.
			if (targetedActor == Player.localPlayer)
			{
				ManagerBehaviour<NotificationManager>.instance.AddNotification(this.notificationSpecification, this.settlement.region.regionalBuilding, activeEvent.GetFormattedDescription(this.settlement));
			}
		}

		private void Tick()
		{
			if (this._activeEvent == null)
			{
				return;
			}
			// Reverts on the tick where the count reaches 0 or below, so 90 remaining days means
			// the 90th day end.
			this._daysToEventConclusion--;
			if (this._daysToEventConclusion <= 0)
			{
				// Effects are reverted before the deactivation callback runs. The state is cleared
				// afterwards, so the settlement can be chosen again.
				this._activeEvent.Revert(this.settlement, this._targetedActor);
				Action<PrAndMarketingEvent, Settlement, IActor> action = this.onEventDeactivatedEvent;
				if (action != null)
				{
					action(this._activeEvent, this.settlement, this._targetedActor);
				}
				this._activeEvent = null;
				this._targetedActor = null;
			}
		}

		private void OnDayEnd(GameDate gd)
		{
			this.Tick();
		}

		protected override void Awake()
		{
			base.Awake();
			ManagerBehaviour<TechTreeManager>.instance.initialized += this.OnTechTreeInitialized;
		}

		private void OnTechTreeInitialized(TechTreeManager techTreeManager, bool isLoadedFromSavegame)
		{
			// Unsubscribes first, so a later initialization signal does not run Initialize again.
			techTreeManager.initialized -= this.OnTechTreeInitialized;
			this.Initialize(techTreeManager, isLoadedFromSavegame);
		}

		private void Initialize(TechTreeManager techTreeManager, bool isLoadedFromSavegame)
		{
			// Reapplies only for a loaded save with both an event and an actor stored. Passing the
			// load flag lets Apply skip effects not marked applyOnLoad.
			if (isLoadedFromSavegame && this._activeEvent != null && this._targetedActor != null)
			{
				string settlementName = this.settlement.settlementName;
				string actorName = this._targetedActor.actorName;
				Debug.Log(string.Format("Re-applying PR & Marketing event of '{0}' to '{1}'.", settlementName, actorName));
				this._activeEvent.Apply(this.settlement, this._targetedActor, isLoadedFromSavegame);
			}
			ManagerBehaviour<TimeManager>.instance.onDayEnd += this.OnDayEnd;
		}

		private void OnDestroy()
		{
			// Unsubscribing is skipped when no TimeManager instance exists.
			if (ManagerBehaviour<TimeManager>.instance != null)
			{
				ManagerBehaviour<TimeManager>.instance.onDayEnd -= this.OnDayEnd;
			}
		}
	}
}
