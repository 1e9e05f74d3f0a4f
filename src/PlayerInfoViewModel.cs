/*
 * Presents one player's statistics for the players panel. Values are read live from the player's
 * statistics agent and actor on each access, and the cashflow label and colour come from lists the
 * panel supplies. Each PlayerBuildingsCount, one per configured tag, shares the same agent, and
 * the company shares view model is built on first request.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public class PlayerInfoViewModel
    {
        private IActor _actor;

        // ReSharper disable once InconsistentNaming
        private IStatisticsAgent _stats;

        // ReSharper disable once InconsistentNaming
        private List<string> _cashflowLabels;

        // ReSharper disable once InconsistentNaming
        private Color[] _cashflowColors;

        // ReSharper disable once InconsistentNaming
        private CompanySharesViewModel _companySharesViewModel;

        public List<PlayerBuildingsCount> buildingsInfos = new List<PlayerBuildingsCount>();

        public PlayerInfoViewModel(IStatisticsAgent agent, IActor actor, PlayerBuildingsCountInfo[] countInfos,
            List<string> cashflowLabels, Color[] cashflowColors)
        {
            _actor = actor;
            _stats = agent;
            _cashflowLabels = cashflowLabels;
            _cashflowColors = cashflowColors;

            // One count entry per configured info, in the same order.
            foreach (PlayerBuildingsCountInfo info in countInfos)
            {
                this.buildingsInfos.Add(new PlayerBuildingsCount(_stats, info.name, info.icon, info.tag));
            }
        }

        public int id => _actor.id;

        // ReSharper disable once InconsistentNaming
        private Building hq => ((IPlayer) _actor)?.hq;

        // ReSharper disable once InconsistentNaming
        public string hqRegion => this.hq?.settlement.settlementName ?? string.Empty;

        public int regionCount => _stats.ownedPermits.Count;

        public string actorName => _actor.actorName;
        public string mainTechTree => _stats.mainTechTree.techTreeName;
        public List<Product> topProduction => _stats.topProduction;
        public List<Product> topSales => _stats.topSales;
        public Color color => _actor.color;
        /// <summary>
        /// The cashflow enum value indexes both lists, so labels and colours must be ordered like
        /// the enum with one entry per value: a value of 2 reads the third label and colour.
        /// </summary>
        public string cashflow => _cashflowLabels[(int) _stats.cashflow];
        public Color cashflowColor => _cashflowColors[(int) _stats.cashflow];
        public bool expandInfo { get; private set; }

        /// <summary>
        /// False while the player has no headquarters; hqRegion then shows an empty string.
        /// </summary>
        public bool hqBuilt => this.hq != null;

        public CompanySharesViewModel companySharesViewModel
        {
            get
            {
                // Returns null without an actor; otherwise creates the view model once and reuses
                // it.
                if (_actor == null)
                {
                    return null;
                }

                if (_companySharesViewModel == null)
                {
                    _companySharesViewModel = new CompanySharesViewModel(_actor);
                }

                return _companySharesViewModel;
            }
        }

        public void ToggleExpandInfo() => this.expandInfo = !this.expandInfo;

        public void FocusOnHQ()
        {
            // Moves the camera to the headquarters with an animated move; does nothing before one
            // is built.
            if (this.hq != null)
            {
                ManagerBehaviour<CameraManager>.instance.LookAt(this.hq, LookAtMovementType.ANIMATED, 1f);
            }
        }

        /// <summary>
        /// Designer-set entry naming a building tag to count, with its label and icon.
        /// </summary>
        [Serializable]
        [LocalizedType]
        public class PlayerBuildingsCountInfo
        {
            [GameDataObjectProperty(typeof(BuildingTag))]
            public BuildingTag tag;
            public string name;
            public SVGAsset icon;
        }

        /// <summary>
        /// Pairs a display name and icon with a building tag; count asks the statistics agent on
        /// each read, so it tracks building changes without a refresh.
        /// </summary>
        [Serializable]
        public class PlayerBuildingsCount
        {
            // ReSharper disable once InconsistentNaming
            private SVGAsset _icon;

            // ReSharper disable once InconsistentNaming
            private IStatisticsAgent _stats;
            private BuildingTag _tag;
            private string _name;

            public PlayerBuildingsCount(IStatisticsAgent stats, string name, SVGAsset icon, BuildingTag tag)
            {
                _stats = stats;
                _icon = icon;
                _tag = tag;
                _name = name;
            }

            public int count => _stats.CountBuildingsWithTag(_tag);

            public SVGAsset icon => _icon;

            public string name => _name;
        }
    }
}
