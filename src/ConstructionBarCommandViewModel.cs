/*
 * Wraps a ConstructionBarCommand for data binding, reading each property from the command on every
 * access except the name, which is uppercased once and cached.
 */
using UnityEngine;
using UI.DataBindings;

namespace ProjectAutomata {
    public class ConstructionBarCommandViewModel {
        string _commandName;


        public ConstructionBarCommand command { get; set; }

        /// <summary>
        /// An empty uppercased result is recomputed on each read.
        /// </summary>
        public string commandName => string.IsNullOrEmpty(_commandName) ? _commandName = command.commandName.ToUpper() : _commandName;

        public string tooltip => command.CachedTooltip;

        public bool executable => command.executable;

        public SVGImporter.SVGAsset svgIcon => command.svgIcon;

        public float iconWidth => command.iconSize.x;

        public float iconHeight => command.iconSize.y;

        public bool isEnabled => command.IsEnabled();

        public bool isActive => command.IsActive();

        /// <summary>
        /// Passes fromHotkey as false, unlike ConstructionBarHotkeys, which passes true.
        /// </summary>
        public void Execute() => command.Execute(false);
    }
}
