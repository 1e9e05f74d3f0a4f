/*
 * Headquarters building behaviour that chooses which configured look is shown, prices and gates
 * changes to it, and serves the building panel. The chosen type and tier are the saved state.
 * Awake resets them, and UpdateVisuals turns on the matching entry's GameObject and caches that
 * entry for the header image. Unlocking compares one formula with the owner's unlocked count in
 * the entry's tech tree category, while cost comes from a second formula over the same tier and
 * type. Once built, it renames AI owners, becomes its owner's HQ and may grant a permit.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class Headquarters : BuildingBehaviour, IBuildModeInfo, IBuildingPanelHeaderImageProvider, IBuildingPanelModuleValidator, IWorldReadyListener, IBuildingBuiltCallbackReceiver 
    {
        [SavegameSerialized]
        private HeadquatersVisualsType _visualsType;
        [SavegameSerialized]
        private int _visualsTier;

        /// <summary>
        /// Set only by UpdateVisuals, so it keeps its earlier value if no entry matches the current
        /// type and tier.
        /// </summary>
        private HeadquatersVisualsConfigEntry _currentVisuals;

#pragma warning disable 649 // Field 'field' is never assigned to, and will always have its default value 'value'
        [FormerlySerializedAs("_visuals")] public HeadquatersVisualsConfigEntry[] visuals;

        [GameDataObjectProperty(typeof(Formula))] public Formula cost;
        [GameDataObjectProperty(typeof(Formula))] public Formula requiredUnlocks;
        [GameDataObjectProperty(typeof(PermitType))] public PermitType permitGrantedWhenBuilt;

        [FormerlySerializedAs("_changeVisualsBillCategory")]
        [GameDataObjectProperty(typeof(MoneyBillCategory))]
        public MoneyBillCategory changeVisualsBillCategory;

        [GameDataObjectProperty(typeof(BuildingPanelModule))] public BuildingPanelModule loansBuildingPanelModule;
        [GameDataObjectProperty(typeof(BuildingPanelModule))] public BuildingPanelModule researchBuildingPanelModule;
        [GameDataObjectProperty(typeof(BuildingPanelModule))] public BuildingPanelModule contractsModule;
#pragma warning restore 649

        public HeadquatersVisualsType visualsType
        {
            get
            {
                return _visualsType;
            }
        }

        public int visualsTier
        {
            get
            {
                return _visualsTier;
            }
        }

        /// <summary>
        /// Sums paidToBuildAmount over every building owned by the local player, whatever this HQ's
        /// owner is: buildings that cost 100 and 250 give 350.
        /// </summary>
        public float totalAssets
        {
            get
            {
                float total = 0f;
                foreach (Building building in ManagerBehaviour<BuildingManager>.instance.buildingsList)
                {
                    if (building.GetOwner() != Player.localPlayer)
                    {
                        continue;
                    }
                    total += (float)building.paidToBuildAmount;
                }
                return total;
            }
        }

        public bool AreVisualsUnlocked(HeadquatersVisualsType type, int tier)
        {
            return GetRequiredUnlocksForVisuals(type, tier) <= 0;
        }

        /// <summary>
        /// Formula result minus the count already unlocked in the entry's category, floored at
        /// zero. For example, 5 required with 3 unlocked gives 2, and 5 required with 7 unlocked
        /// gives 0. A missing category logs and returns 0, so AreVisualsUnlocked then reports true.
        /// </summary>
        public int GetRequiredUnlocksForVisuals(HeadquatersVisualsType type, int tier)
        {
            HeadquartersFormulaArguments args = new HeadquartersFormulaArguments(tier, (int)type);
            int requiredCount = (int)requiredUnlocks.Evaluate(args);
            TechTreeCategory category = GetTechTreeCategory(type, tier);
            if (!category)
            {
                Debug.LogErrorFormat("No tech tree category assigned to visuals {0} - {1}.", type, tier);
                return 0;
            }
            int alreadyUnlockedCount = category.CountUnlocked(building.buildingOwner.Get<ITechTreeAgent>());
            return Mathf.Max(requiredCount - alreadyUnlockedCount, 0);
        }

        /// <summary>
        /// All four must hold: a type other than the default, unlocked, differing from the current
        /// pair in type or tier, and affordable by the building's owner.
        /// </summary>
        public bool CanSetVisuals(HeadquatersVisualsType type, int tier)
        {
            return type != HeadquatersVisualsType.DEFAULT 
                && AreVisualsUnlocked(type, tier) 
                && (_visualsType != type || _visualsTier != tier) 
                && building.GetOwner().Get<IMoneyAgent>().CanPay(GetVisualsCost(type, tier));
        }

        public float GetVisualsCost(HeadquatersVisualsType type, int tier)
        {
            HeadquartersFormulaArguments args = new HeadquartersFormulaArguments(tier, (int)type);
            return (float)cost.Evaluate(args);
        }

        /// <summary>
        /// force skips both the checks and the payment, leaving only the state change and the
        /// refresh; without it, the cost goes from the local player to State.
        /// </summary>
        public bool SetVisuals(HeadquatersVisualsType type, int tier, bool force = false)
        {
            if (!force && !CanSetVisuals(type, tier))
            {
                Debug.LogError(string.Format("Cannot set visuals {0} T{1}.", type, tier));
                return false;
            }
            _visualsType = type;
            _visualsTier = tier;
            UpdateVisuals();
            if (!force)
            {
                ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.localPlayer.Get<IMoneyAgent>(), State.instance.Get<IMoneyAgent>(), GetVisualsCost(type, tier), changeVisualsBillCategory, transform.position);
            }
            return true;
        }

        private void UpdateVisuals() 
        {
            // Every entry is visited so non-matching looks are switched off as well as the new one
            // switched on; entries without a GameObject are logged and skipped.
            for (int i = 0; i < visuals.Length; i++)
            {
                HeadquatersVisualsConfigEntry config = visuals[i];
                if (!config.visuals)
                {
                    Debug.LogError(string.Format("Null visuals on entry {0} T{1} at index {2}.", config.type, config.tier, i));
                    continue;
                }
                bool active = config.type == _visualsType && config.tier == _visualsTier;
                config.visuals.SetActive(active);
                if (active)
                {
                    _currentVisuals = config;
                }
            }
        }

        /// <summary>
        /// The first entry with this type and tier wins; the result is null when none matches.
        /// </summary>
        public TechTreeCategory GetTechTreeCategory(HeadquatersVisualsType type, int tier)
        {
            foreach (HeadquatersVisualsConfigEntry config in visuals)
            {
                if (config.type == type && config.tier == tier)
                {
                    return config.techTreeCategory;
                }
            }
            return null;
        }

        public void OpenBuildingPanelContractsTab()
        {
            BuildingPanelHelper.OpenBuildingPanel(building, contractsModule);
        }

        /// <summary>
        /// Starts from the default type at tier 0; OnWorldBecameReady refreshes again, showing
        /// whatever pair the fields hold by then.
        /// </summary>
        private void Awake()
        {
            _visualsType = HeadquatersVisualsType.DEFAULT;
            _visualsTier = 0;
            UpdateVisuals();
        }
        
        /// <summary>
        /// Runs once placement finishes. AI owners lend the building their name, and any IPlayer
        /// owner gets it as hq. The permit is granted in the building's region only if the owner
        /// holds none of that type, so an owner who already has one gets nothing extra.
        /// </summary>
        public void OnBuilt(Building building)
        {
            AiPlayer aiPlayer = building.GetOwner() as AiPlayer;
            if (aiPlayer != null)
            {
                building.buildingName = aiPlayer.actorName;
            }
            IPlayer player = building.GetOwner() as IPlayer;
            if (player != null)
            {
                player.hq = building;
            }
            
            if (permitGrantedWhenBuilt && !ManagerBehaviour<PermitManager>.instance.HasAnyPermits(building.GetOwner(), permitGrantedWhenBuilt)) 
            {
                ManagerBehaviour<PermitManager>.instance.GrantPermitToActor(building.region, permitGrantedWhenBuilt, building.GetOwner());
            }
        }

        /// <summary>
        /// The three build-mode answers are fixed to false: the HQ cannot be duplicated, demolished
        /// or undone.
        /// </summary>
        public bool CanBeDuplicated() 
        {
            return false;
        }

        public bool CanBeDemolished()
        {
            return false;
        }

        public bool CanBeUndone()
        {
            return false;
        }

        /// <summary>
        /// Depends on UpdateVisuals having cached a matching entry.
        /// </summary>
        public Sprite GetHeaderImage()
        {
            return _currentVisuals.header;
        }

        /// <summary>
        /// Only these two modules are validated here; ValidateModule throws for any other, so this
        /// check has to come first.
        /// </summary>
        public bool IsValidatorForModule(BuildingPanelModule module)
        {
            return module == loansBuildingPanelModule 
                || module == researchBuildingPanelModule;
        }

        /// <summary>
        /// Both modules are hidden for any owner other than the local player. Loans show only
        /// without infinite money, and research shows only while the tech tree is enabled.
        /// </summary>
        public bool ValidateModule(BuildingPanelModule module)
        {
            if (building.GetOwner() != Player.localPlayer)
            {
                return false;
            }
            if (module == loansBuildingPanelModule)
            {
                return !Player.localPlayer.Get<IMoneyAgent>().infiniteMoney;
            }
            if (module == researchBuildingPanelModule)
            {
                return ManagerBehaviour<TechTreeManager>.instance.isEnabled;
            }
            throw new ArgumentException();
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame) 
        {
            UpdateVisuals();
        }
    }

    /// <summary>
    /// One selectable HQ look. Type and tier identify it, techTreeCategory gates it, header feeds
    /// the panel image and visuals is the GameObject being toggled.
    /// </summary>
    [Serializable]
    public class HeadquatersVisualsConfigEntry 
    {
        public HeadquatersVisualsType type;
        public int tier;
        [GameDataObjectProperty(typeof(TechTreeCategory))]
        public TechTreeCategory techTreeCategory;
        public Sprite icon;
        public Sprite header;
        public GameObject visuals;
    }
}
