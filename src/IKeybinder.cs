/*
 * Starts listening for a key to bind, reports the chosen Key through a callback, and optionally
 * targets an InputButton; callers can ask whether it is listening or cancel.
 */
using System;

namespace ProjectAutomata
{
	public interface IKeybinder
	{
		void StartBinding(Action<Key> onBind, InputButton button = null);

		bool IsListening();

		void Cancel();
	}
}
