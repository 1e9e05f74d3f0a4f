/*
 * Actor component holding an actor's world events: it activates, checks and ends single events,
 * ends every event matching a predicate, lists active static and dynamic events, and applies
 * static event effects once or monthly. eventActivated and eventEnded carry the event, and
 * canAcceptEvents reports whether it may take events. Its attribute marks it as a savegame entity
 * component.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface IWorldEventAgent : IActorComponent
	{
		event Action<WorldEventBase> eventActivated;

		event Action<WorldEventBase> eventEnded;

		bool canAcceptEvents { get; }

		void ActivateEvent(WorldEventBase e);

		IEnumerable<StaticWorldEvent> GetActiveStaticEvents();

		IEnumerable<DynamicWorldEvent> GetActiveDynamicEvents();

		bool HasEvent(WorldEventBase e);

		void EndEvent(WorldEventBase e);

		void EndAllWithCondition(Predicate<WorldEventBase> condition);

		/// <summary>
		/// The loading flag defaults to false.
		/// </summary>
		void ApplyEventEffect(StaticWorldEvent e, bool isLoadingSavegame = false);

		void ApplyMonthlyEffect(StaticWorldEvent e, WorldEventEffect effect);

		/// <summary>
		/// Returns a fine or grant money amount for an effect after a modifier is applied.
		/// </summary>
		float GetFineOrGrantMoneyAmountAfterModifier(WorldEventEffect effect);
	}
}
