/*
 * Wraps one TechTree for the UI, forwarding its icon, order and name and asking the local player's
 * tech tree agent whether demo mode locks it; the tree is required and fixed at construction.
 */
using System;
using SVGImporter;

namespace ProjectAutomata
{
    public class TechTreeUIViewModel
    {
        public TechTreeUIViewModel(TechTree techTree)
        {
            if (techTree == null)
                throw new ArgumentNullException(nameof(techTree));
            this.techTree = techTree;
        }

        public TechTree techTree { get; }
        public SVGAsset icon => techTree.icon;
        public int priority => techTree.uiOrder;
        public string techTreeName => techTree.techTreeName;
        public bool lockedByDemo => this.techTree && Player.localPlayer.techTree.LockedByDemoMode(techTree);
        public bool selected { get; set; }
    }
}
