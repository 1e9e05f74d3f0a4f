/*
 * Presents one visible menu group to data binding; ConstructionBarMenuViewModel sets group, index
 * and layoutMaxColumnCount.
 */
using System.Collections.Generic;

namespace ProjectAutomata {
    public class ConstructionBarMenuEntryGroupViewModel {
        public ConstructionBarMenuEntryGroup group { get; set; }

        public string name => group.name;

        public List<IConstructionBarMenuEntry> entries => group.entries;

        public int layoutMaxColumnCount { get; set; } = 3;

        /// <summary>
        /// Position among all groups, not the visible slot, so parity stays the same while
        /// scrolling.
        /// </summary>
        public int index { get; set; }

        public bool evenIndex => index % 2 == 0;

        public bool oddIndex => !evenIndex;
    }
}
