/*
 * Routes construction bar commands to behaviour registered by command id. RegisterCommand wraps
 * four delegates into one logic object per id and raises commandRegistered. Execute and the three
 * queries look that object up, call it, and turn any exception it throws into a logged error.
 * Every public entry point first rejects a null command or an empty id by throwing.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using ProjectAutomata.Events;

namespace ProjectAutomata {

	public static class ConstructionBar {

		/// <summary>
		/// Raised after every registration, including one that replaces the logic of an id already
		/// registered.
		/// </summary>
		public static event Action<ConstructionBarCommand> commandRegistered;

		public static void Execute(ConstructionBarCommand command, bool fromHotkey) {
			ThrowIfInvalidCommand(command);

			// Commands that are not executable are ignored silently, with no log and no event.
			if (!command.executable) { return; }

			if (!TryGetCommandLogic(command, out IConstructionBarCommandLogic logic)) { return; }

			// The execute event is dispatched only when the logic returns normally; a throw skips
			// the event and is logged instead.
			try {
				logic.Execute(command, fromHotkey: fromHotkey);
				ManagerBehaviour<EventDispatcher>.instance
					.DispatchEvent(new ConstructionBarCommandExecuteEvent(command));
			}
			catch (Exception e) {
				LogLogicError(command, nameof(IConstructionBarCommandLogic.Execute), e);
			}
		}

		public static bool IsEnabled(ConstructionBarCommand command) {
			ThrowIfInvalidCommand(command);

			// A command with no registered logic counts as enabled; one whose logic throws is
			// logged and also counts as enabled.
			if (!TryGetCommandLogic(command, out IConstructionBarCommandLogic logic)) { return true; }

			try {
				return logic.IsEnabled(command);
			}
			catch (Exception e) {
				LogLogicError(command, nameof(IConstructionBarCommandLogic.IsEnabled), e);
			}

			return true;
		}

		public static bool IsActive(ConstructionBarCommand command) {
			ThrowIfInvalidCommand(command);

			// Unregistered commands are reported as inactive here and as hidden by IsVisible.
			if (!TryGetCommandLogic(command, out IConstructionBarCommandLogic logic)) { return false; }

			try {
				return logic.IsActive(command);
			}
			catch (Exception e) {
				LogLogicError(command, nameof(IConstructionBarCommandLogic.IsActive), e);
			}

			return true;
		}

		public static bool IsVisible(ConstructionBarCommand command) {
			ThrowIfInvalidCommand(command);

			if (!TryGetCommandLogic(command, out IConstructionBarCommandLogic logic)) { return false; }

			try {
				return logic.IsVisible(command);
			}
			catch (Exception e) {
				LogLogicError(command, nameof(IConstructionBarCommandLogic.IsVisible), e);
			}

			return true;
		}

		/// <summary>
		/// Holds one logic object per command id, keyed with the dictionary's default ordinal
		/// string equality.
		/// </summary>
		private static readonly Dictionary<string, IConstructionBarCommandLogic> _logicByCommandId = new Dictionary<string, IConstructionBarCommandLogic>();
		private static bool TryGetCommandLogic(ConstructionBarCommand command, out IConstructionBarCommandLogic logic) {
			return _logicByCommandId.TryGetValue(command.commandId, out logic);
		}

		private static void LogLogicError(ConstructionBarCommand command, string methodName, Exception e) {
			Debug.LogError($"{command.commandId}: exception thrown by {methodName}.");
			Debug.LogException(e);
		}

		public static void RegisterCommand(
			ConstructionBarCommand command,
			ExecuteCommandDelegate executeDelegate,
			CommandIsEnanbled isEnabledDelegate,
			CommandIsActiveDelegate isActiveDelegate,
			CommandIsVisibleDelegate isVisibleDelegate = null
			) {

			ThrowIfInvalidCommand(command);

			IConstructionBarCommandLogic logic = new ConstructionBarCommandLogic(executeDelegate, isEnabledDelegate, isActiveDelegate, isVisibleDelegate);
			// Indexer assignment, so registering an id again replaces its earlier logic instead of
			// throwing.
			_logicByCommandId[command.commandId] = logic;

			commandRegistered?.Invoke(command);
		}

		private static void ThrowIfInvalidCommand(ConstructionBarCommand command) {
			if (command == null) { throw new ArgumentNullException(nameof(command)); }
			// An empty id is also reported as an ArgumentNullException naming commandId.
			if (string.IsNullOrEmpty(command.commandId)) { throw new ArgumentNullException(nameof(command.commandId)); }
		}
	}
}
