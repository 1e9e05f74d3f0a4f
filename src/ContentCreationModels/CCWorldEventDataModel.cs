/*
 * Fills a StaticWorldEventData scriptable object from JSON. Top-level fields are copied or
 * resolved directly. Each of the three difficulty blocks is converted through nested Get methods:
 * a difficulty holds a duration range and a list of effects, and each effect converts its product,
 * building, recipe and network filters into runtime filter objects. Name lists inside filters are
 * resolved to game-data assets such as products, buildings, recipes and tags.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationModel(entityType = typeof(StaticWorldEventData))]
public class CCWorldEventDataModel : CCSingleSOModel<StaticWorldEventData>
{
    /// <summary>
    /// The alias ties this field to the object's eventName for validation.
    /// </summary>
    [CCMValidationFieldAlias("eventName")]
    public string displayName;
    public string description;
    /// <summary>
    /// The alias ties this field to the object's icon for validation.
    /// </summary>
    [CCMValidationFieldAlias("icon")]
    public string svgIcon;
    public WorldEventType type = WorldEventType.Neutral;
    public int when;

    public WorldEventDataDifficulty easy;
    public WorldEventDataDifficulty normal;
    public WorldEventDataDifficulty hard;

    /// <summary>
    /// Empty root of the filter hierarchy; it carries no data.
    /// </summary>
    public class WorldEventEffectFilter
    {
    }


    /// <summary>
    /// Adds the amount shared by product, building and recipe filters, written in JSON as the
    /// enum's name.
    /// </summary>
    public class WorldEventEffectFilterWithAmount : WorldEventEffectFilter
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public WorldEventEffectFilterAmount amount;
    }


    public class WorldEventProductFilter : WorldEventEffectFilterWithAmount
    {
        public bool fromAll;
        public string[] fromProducts;
        public string[] fromTags;

        public string[] categoryRestrictions;
        /// <summary>
        /// Copies the flag and amount, then resolves category, product and tag names to their asset
        /// types.
        /// </summary>
        public new ProjectAutomata.WorldEventProductFilter Get()
        {
            var x = new ProjectAutomata.WorldEventProductFilter();
            x.fromAll = fromAll;
            x.amount = amount;
            x.categoryRestrictions = ContentCreationUtil.ResolveGameDataAssets<DataCategory>(categoryRestrictions).ToArray();
            
            x.fromProducts = ContentCreationUtil.ResolveGameDataAssets<ProductDefinition>(fromProducts).ToArray();
            x.fromTags = ContentCreationUtil.ResolveGameDataAssets<ProductTag>(fromTags).ToArray();
            return x;
        }
    }

    public class WorldEventBuildingFilter : WorldEventEffectFilterWithAmount
    {
        public bool fromAll;
        public string[] fromBuildings;
        public string[] fromTags;
        /// <summary>
        /// Resolves building names to Building assets and tag names to BuildingTag assets.
        /// </summary>
        public new ProjectAutomata.WorldEventBuildingFilter Get()
        {
            var x = new ProjectAutomata.WorldEventBuildingFilter();
            x.fromAll = fromAll;
            x.amount = amount;
            x.fromBuildings = ContentCreationUtil.ResolveGameDataAssets<Building>(fromBuildings).ToArray();
            x.fromTags = ContentCreationUtil.ResolveGameDataAssets<BuildingTag>(fromTags).ToArray();
            return x;
        }
    }

    public class WorldEventRecipeFilter : WorldEventEffectFilterWithAmount
    {
        public bool fromAll;
        public string[] fromRecipes;
        public new ProjectAutomata.WorldEventRecipeFilter Get()
        {
            var x = new ProjectAutomata.WorldEventRecipeFilter();
            x.fromAll = fromAll;
            x.amount = amount;
            // Each recipe name is resolved as a Recipe asset.
            x.fromRecipes = ContentCreationUtil.ResolveGameDataAssets<Recipe>(fromRecipes).ToArray();
            return x;
        }
    }

    /// <summary>
    /// Holds only a network name, which is copied as a string without lookup.
    /// </summary>
    public class WorldEventNetworkFilter : WorldEventEffectFilter
    {
        public string network;
        public new ProjectAutomata.WorldEventNetworkFilter Get()
        {
            var x = new ProjectAutomata.WorldEventNetworkFilter();
            x.network = network;
            return x;
        }
    }

    /// <summary>
    /// One effect of an event: its type, an integer modifier, where it applies, and four filters.
    /// </summary>
    public class WorldEventEffectData
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public WorldEventEffectType type;
        public int modifier;
        [JsonConverter(typeof(StringEnumConverter))]
        public WorldEventEffectWhereFilter whereFilter;
        public WorldEventProductFilter productFilter;
        public WorldEventBuildingFilter buildingFilter;
        public WorldEventRecipeFilter recipeFilter;
        public WorldEventNetworkFilter networkFilter;

        /// <summary>
        /// All four filters are converted, so each must be present in the effect's JSON.
        /// </summary>
        public ProjectAutomata.WorldEventEffectData Get()
        {
            var x = new ProjectAutomata.WorldEventEffectData();
            x.type = type;
            x.modifier = modifier;
            x.whereFilter = whereFilter;
            x.productFilter = productFilter.Get();
            x.buildingFilter = buildingFilter.Get();
            x.networkFilter = networkFilter.Get();
            x.recipeFilter = recipeFilter.Get();
            return x;
        }
    }

    /// <summary>
    /// Per-difficulty settings: a duration range that defaults to 1 to 1, and the effect list.
    /// </summary>
    public class WorldEventDataDifficulty
    {
        public int durationMin = 1;
        public int durationMax = 1;
        public WorldEventEffectData[] effects;
        public new ProjectAutomata.WorldEventDataDifficulty Get()
        {
            var x = new ProjectAutomata.WorldEventDataDifficulty();
            x.durationMin = durationMin;
            x.durationMax = durationMax;
            // Effects become a List in the runtime object, in JSON order; the effects array must
            // be present.
            x.effects = effects.Select(e => e.Get()).ToList();
            return x;
        }
    }

    /// <summary>
    /// Writes into the loaded object; all three difficulties must be set in the JSON because each
    /// one is converted.
    /// </summary>
    public override void LoadData()
    {
        obj.eventName = displayName;
        obj.description = description;
        // The icon name is loaded as an SVG asset.
        obj.icon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
        obj.type = type;
        obj.when = when;
        obj.easy = easy.Get();
        obj.normal = normal.Get();
        obj.hard = hard.Get();
    } 
    
}
}
