/*
 * Maps tech tree models onto TechTree and TechTreeUnlock scriptable objects.
 * CCTechTreeUnlockModel<T> fills the unlock fields shared by all unlock kinds, resolving names
 * into icons, formulas, other unlocks and tree placements. Each concrete unlock model calls
 * base.LoadData before resolving its own references: buildings, recipes or overriding generic
 * unlocks. Alias attributes pair displayName and svgIcon with target fields such as unlockName,
 * techTreeName and icon for ValidateModel.
 */
using UnityEngine;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(TechTreeBuildingPriceUnlock))]
    public class CCTechTreeBuildingPriceUnlockModel : CCTechTreeUnlockModel<TechTreeBuildingPriceUnlock>
    {
        public string[] buildings;
        public float percentage;
        
        public override void LoadData()
        {
            base.LoadData();
            obj.buildings = ContentCreationUtil.ResolveGameDataAssets<Building>(buildings).ToArray();
            obj.percentage = percentage;
        }
    }
    
    [ContentCreationModel(entityType = typeof(TechTreeBuildingUnlock))]
    public class CCTechTreeBuildingUnlockModel : CCTechTreeUnlockModel<TechTreeBuildingUnlock>
    {
        public string building;
        
        public override void LoadData()
        {
            base.LoadData();
            obj.building = ContentCreationUtil.ResolveGameDataAsset<Building>(building);
        }
    }
    
    [ContentCreationModel(entityType = typeof(TechTreeGenericUnlock))]
    public class CCTechTreeGenericUnlockModel : CCTechTreeUnlockModel<TechTreeGenericUnlock>
    {
        public string[] overrides;
        
        public override void LoadData()
        {
            base.LoadData();
            obj.overrides = ContentCreationUtil.ResolveGameDataAssets<TechTreeGenericUnlock>(overrides).ToArray();
        }
    }
    
    [ContentCreationModel(entityType = typeof(TechTree))]
    public class CCTechTreeModel : CCSingleSOModel<TechTree>
    {
        [CCMValidationFieldAlias("techTreeName")]
        public string displayName;
        [CCMValidationFieldAlias("icon")]
        public string svgIcon;                
        public string category;

        public int uiOrder;
        
        public override void LoadData()
        {
            obj.techTreeName = displayName;
            // The icon goes through ResolveAsset as an SVGAsset, the same lookup the unlock models
            // use for their icons.
            obj.icon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
            obj.category = ContentCreationUtil.ResolveGameDataAsset<TechTreeCategory>(category);
            obj.uiOrder = uiOrder;
        }
    }
    
    [ContentCreationModel(entityType = typeof(TechTreeRecipeUnlock))]
    public class CCTechTreeRecipeUnlockModel : CCTechTreeUnlockModel<TechTreeRecipeUnlock>
    {
        public string[] recipes;
        
        public override void LoadData()
        {
            base.LoadData();
            obj.recipes = ContentCreationUtil.ResolveGameDataAssets<Recipe>(recipes).ToArray();
        }
    }
    
    public class CCTechTreeUnlockModel<T> : CCSingleSOModel<T> where T:TechTreeUnlock
    {
        [CCMValidationFieldAlias("unlockName")]
        public string displayName;
        public string description;
        [CCMValidationFieldAlias("icon")]
        public string svgIcon;
        public bool isTeaser;
        public bool unlockedByDefault;
        public string[] requiredUnlocks;        
        public string[] includedUnlocks;
        public string researchCost;
        public string researchTime;
		public int tier;        
        public TechTreePlacement[] trees;

        /// <summary>
        /// Serializable so Unity can store placements inside the model; Get converts one into the
        /// runtime TechTreeUnlock.TechTreePlacement, with the tree name resolved to a TechTree.
        /// </summary>
        [System.Serializable]
        public struct TechTreePlacement
        {
            public string tree;
            public int column;

            public TechTreeUnlock.TechTreePlacement Get()
            {
                return new TechTreeUnlock.TechTreePlacement
                {
                    tree = ContentCreationUtil.ResolveGameDataAsset<TechTree>(tree),
                    column = column
                };
            }
        }
        
        public override void LoadData()
        {
		    obj.unlockName = displayName;
		    obj.description = description;
		    obj.icon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
		    obj.isTeaser = isTeaser;
		    obj.unlockedByDefault = unlockedByDefault;
            obj.requiredUnlocks = ContentCreationUtil.ResolveGameDataAssets<TechTreeUnlock>(requiredUnlocks).ToArray();
		    obj.includedUnlocks = ContentCreationUtil.ResolveGameDataAssets<TechTreeUnlock>(includedUnlocks).ToArray();
		    obj.researchCost = ContentCreationUtil.ResolveGameDataAsset<Formula>(researchCost);
		    obj.researchTime = ContentCreationUtil.ResolveGameDataAsset<Formula>(researchTime);
		    obj.tier = tier;
		    // trees must be non-null, since Select on null throws ArgumentNullException; unlike
		    // the other collections here, the placements end up in a List.
		    obj.trees = trees.Select(x=>x.Get()).ToList();
        }
    }
}
