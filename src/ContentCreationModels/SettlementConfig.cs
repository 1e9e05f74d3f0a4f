/*
 * Turns a settlement configuration model into the SettlementConfig scriptable object and its
 * nested config objects. CCSettlementConfigModel.LoadData resolves names into a prefab, needs and
 * settlement types, then has each of its five sub-models build a fresh runtime config through Get.
 * Sub-models are plain classes that copy or resolve their own fields. Need models share
 * CCSettlementNeedModel, whose LoadData sets the common interval, chance and production flag
 * before subclasses add theirs.
 */
using UnityEngine;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType=typeof(ProjectAutomata.SettlementConfig))]
    public class CCSettlementConfigModel: CCSingleSOModel<SettlementConfig>
    {
		public string settlementPrefab;
		public string[] associatedTypes;
		public string[] needs;
		public CCSettlementGrowthConfigSubModel growth;
		public CCSettlementUrbanAreaConfigSubModel urbanArea;
		public CCSettlementShopsConfigSubModel shops;
		public CCSettlementRoadPlacementConfigSubModel roads;
		public CCSettlementLoanConfigSubModel loans;
        /// <summary>
        /// Each sub-model must be non-null, since Get is called on it directly; a missing section
        /// throws NullReferenceException, leaving the fields assigned before it already set on obj.
        /// </summary>
        public override void LoadData()
        {
            obj.settlementPrefab = ContentCreationUtil.ResolveGameDataAsset<Settlement>(settlementPrefab);
            obj.needs = ContentCreationUtil.ResolveGameDataAssets<SettlementNeed>(needs).ToArray();
            // The model's associatedTypes names feed the target's appliesTo field.
            obj.appliesTo = ContentCreationUtil.ResolveGameDataAssets<SettlementType>(associatedTypes).ToArray();
            obj.growth = growth.Get();
            obj.urbanArea = urbanArea.Get();
            obj.shops = shops.Get();
            obj.roads = roads.Get();
            obj.loans = loans.Get();
        }
    }    

    public class CCSettlementGrowthConfigSubModel
    {
    	public int minPopulationLimit = 250000;
    	public int maxPopulationLimit = 500000;
    	public int maxProductsAffectingGrowth = 5;
    	public int growthThreshold = 1;
    	public int prosperityThreshold = 5;
    	public int minGrowthPerConsumedProduct = 250;
    	public int maxGrowthPerConsumedProduct = 750;
    	public int consumeProductsInterval = 15;
        /// <summary>
        /// Builds a new object on each call, so changing the returned config never touches the
        /// model's values.
        /// </summary>
        public SettlementGrowthConfig Get()
        {
            SettlementGrowthConfig ret = new SettlementGrowthConfig();
            ret.consumeProductsInterval = consumeProductsInterval;
            ret.growthThreshold = growthThreshold;
            ret.maxGrowthPerConsumedProduct = maxGrowthPerConsumedProduct;
            ret.minPopulationLimit = minPopulationLimit;
            ret.maxPopulationLimit = maxPopulationLimit;
            ret.maxProductsAffectingGrowth = maxProductsAffectingGrowth;
            ret.minGrowthPerConsumedProduct = minGrowthPerConsumedProduct;
            ret.prosperityThreshold = prosperityThreshold;
            return ret;
        }
        
    }

    [ContentCreationModel(entityType=typeof(SettlementGrowthNeed))]
    public class CCSettlementGrowthNeed: CCSettlementNeedModel<SettlementGrowthNeed>
    {
        public CCSettlementGrowthNeed()
        {
        }

    }

    public class CCSettlementLoanConfigSubModel
    {
		/// <summary>
		/// The aliases let ValidateModel match these formula-name fields against target fields
		/// named amount, duration and apr.
		/// </summary>
		[CCMValidationFieldAlias("amount")]
		public string loanAmountFormula;
		[CCMValidationFieldAlias("duration")]
        public string loanDurationFormula;
		[CCMValidationFieldAlias("apr")]
		public string loanAprFormula;
        public SettlementLoanConfig Get()
        {
            SettlementLoanConfig ret = new SettlementLoanConfig();
            ret.amount = ContentCreationUtil.ResolveGameDataAsset<Formula>(loanAmountFormula);
            ret.duration = ContentCreationUtil.ResolveGameDataAsset<Formula>(loanDurationFormula);
            ret.apr = ContentCreationUtil.ResolveGameDataAsset<Formula>(loanAprFormula);
            return ret;
        }
    }

    /// <summary>
    /// Subclasses that override LoadData call base.LoadData first, as CCSettlementTreesNeedModel
    /// does, so the shared fields are set before their own.
    /// </summary>
    public abstract class CCSettlementNeedModel<T>: CCSingleSOModel<T> where T: SettlementNeed
    {
        public bool requiresProductionEnabled;
        /// <summary>
        /// interval and chance both start at 1 and are copied without any range check.
        /// </summary>
        public int interval = 1;
        public float chance = 1f;
        public override void LoadData()
        {
            obj.interval = interval;
            obj.requiresProductionEnabled = requiresProductionEnabled;    
            obj.chance = chance;    
        }
    }
    
    public class CCSettlementRoadPlacementConfigSubModel
    {
		public SettlementBuildingRoadTierConfig[] tiers;
        public SettlementRoadPlacementConfig Get()
        {
            // tiers must be non-null, because Select on a null array throws ArgumentNullException;
            // each entry yields one runtime tier, in array order.
            return new SettlementRoadPlacementConfig
            {
				tiers = tiers.Select(t => t.Get()).ToArray()
            };
        }
        /// <summary>
        /// Shares its name with ProjectAutomata.SettlementBuildingRoadTierConfig, so Get spells out
        /// the namespace to build the runtime type and not this nested one.
        /// </summary>
        public class SettlementBuildingRoadTierConfig
        {
            public string tag;
            public int tier;
            public ProjectAutomata.SettlementBuildingRoadTierConfig Get()
            {
                return new ProjectAutomata.SettlementBuildingRoadTierConfig()
                {
                    tag = ContentCreationUtil.ResolveGameDataAsset<BuildingTag>(tag),
                    tier = tier
                };
            }
        }
    }

    public class CCSettlementShopsConfigSubModel
    {
    	public float[] demandTierModifiers;
    	public ShopPriceModifier[] priceModifiers;
        public int shopPopulationCoverage = 100000;
        public int max = 9;

        /// <summary>
        /// Both arrays are assigned by reference, so the returned config and this model share the
        /// same array instances, and a change made through one shows in the other.
        /// </summary>
        public SettlementShopsConfig Get()
        {
            SettlementShopsConfig ret = new SettlementShopsConfig();
            ret.demandTierModifiers = demandTierModifiers;
            ret.max = max;
            ret.priceModifiers = priceModifiers;
            ret.shopPopulationCoverage = shopPopulationCoverage;
            return ret;
        }
        
    }

    [ContentCreationModel(entityType=typeof(SettlementTreesNeed))]
    public class CCSettlementTreesNeedModel: CCSettlementNeedModel<SettlementTreesNeed>
    {
        public string tree;

        public CCSettlementTreesNeedModel()
        {
        }

        /// <summary>
        /// The base call sets interval, requiresProductionEnabled and chance; after that the tree
        /// name is resolved to a ResourceNode.
        /// </summary>
        public override void LoadData()
        {
            base.LoadData();
            obj.tree = ContentCreationUtil.ResolveGameDataAsset<ResourceNode>(tree);
        }
    }
    
    [ContentCreationModel(entityType=typeof(SettlementUrbanAreaConfig))]
    public class CCSettlementUrbanAreaConfigSubModel
    {
        public int urbanAreaRadius;
        public int minBlockWidth = 2;
        public int maxBlockWidth = 3;
        public int minBlockHeight = 2;
        public int maxBlockHeight = 3;
        /// <summary>
        /// Copies the radius and the block size ranges, 2 to 3 by default for both width and
        /// height, into a new runtime object.
        /// </summary>
        public SettlementUrbanAreaConfig Get()
        {   
            SettlementUrbanAreaConfig ret = new SettlementUrbanAreaConfig();
            ret.urbanAreaRadius = urbanAreaRadius;
            ret.maxBlockHeight = maxBlockHeight;
            ret.maxBlockWidth = maxBlockWidth;
            ret.minBlockHeight = minBlockHeight;
            ret.minBlockWidth = minBlockWidth;
            return ret;
        }
        
    }
}
