/*
 * Adapts four caller-supplied delegates to IConstructionBarCommandLogic, so a command's execute,
 * enabled, active and visible checks can be given inline. Each method forwards its command
 * straight to the matching delegate.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class ConstructionBarCommandLogic : IConstructionBarCommandLogic {
        readonly ExecuteCommandDelegate _executeDelegate;
        readonly CommandIsEnanbled _isEnabledDelegate;
        readonly CommandIsActiveDelegate _isActiveDelegate;
        readonly CommandIsVisibleDelegate _isVisibleDelegate;


        /// <summary>
        /// isVisibleDelegate is optional; the other three are invoked without a null check.
        /// </summary>
        public ConstructionBarCommandLogic(ExecuteCommandDelegate executeDelegate, CommandIsEnanbled isEnabledDelegate, CommandIsActiveDelegate isActiveDelegate, CommandIsVisibleDelegate isVisibleDelegate = null) {
            _executeDelegate = executeDelegate;
            _isEnabledDelegate = isEnabledDelegate;
            _isActiveDelegate = isActiveDelegate;
            _isVisibleDelegate = isVisibleDelegate;
        }

        public void Execute(ConstructionBarCommand command, bool fromHotkey) => _executeDelegate(command, fromHotkey);

        public bool IsEnabled(ConstructionBarCommand command) => _isEnabledDelegate(command);

        public bool IsActive(ConstructionBarCommand command) => _isActiveDelegate(command);

        /// <summary>
        /// With no visibility delegate, every command counts as visible.
        /// </summary>
        public bool IsVisible(ConstructionBarCommand command) => _isVisibleDelegate == null ? true : _isVisibleDelegate(command);
	}
}
