/*
 * Construction bar entry for a network's one-way variant; it takes its texts and images from the
 * network's oneWay config and starts the network build mode with the one-way flag set.
 */
using System.Linq;

namespace ProjectAutomata
{
    using UnityEngine;
    using UnityEngine.Events;
    
    public class OneWayConstructionBarMenuEntryViewModel : StandardNetworkConstructionBarMenuEntryViewModel
    {
        /// <summary>
        /// Always uses the last configured tier, and Last() throws if the tier list is empty.
        /// </summary>
        public OneWayConstructionBarMenuEntryViewModel(ConnectivityNetworkUiConfig network)
            : base(network, network.tiers.Last())
        { }

        public override bool isActive
        {
            get
            {
                // Network and tier are not compared, so the entry reads as active whenever that
                // build mode runs one-way.
                return BuildModeConnectivityNetwork.instance.enabled
                       && BuildModeConnectivityNetwork.instance.oneWay;
            }
        }

        public override bool isLocked
        {
            get
            {
                var unlock = network.oneWay.unlock;
                // A missing unlock or no local player counts as unlocked.
                return unlock && Player.localPlayer
                              && !Player.localPlayer.techTree.IsUnlocked(unlock);
            }
        }

        public override string name => network.oneWay.displayName;

        public override string description => network.oneWay.description;

        public override Sprite image => network.oneWay.image;

        /// <summary>
        /// Without a dedicated locked image, this reuses the normal image, and
        /// desaturateLockedImage then reports true.
        /// </summary>
        public override Sprite lockedImage =>
            !network.oneWay.imageLocked ? image : network.oneWay.imageLocked;

        public override bool desaturateLockedImage => !network.oneWay.imageLocked;

        protected override void StartBuildMode()
        {
            BuildModeConnectivityNetwork.instance
                .PrepareAndStartMode(network.network, tier.tier, true);
        }
    }
}
