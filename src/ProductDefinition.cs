/*
 * Describes a product as a game data asset: name, icons, price formula, tags and a category that
 * can be replaced after loading. When game data loads, OnGameDataLoaded asks the optional category
 * provider for an override, tells GameData to refresh the product's category, and caches the
 * instance id. Tags are tested through a lazily built Tagsonomy that follows implied tags.
 * GetByInstanceId maps cached ids back to definitions through a static dictionary built on first
 * use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [Serializable]
    [SavegameGameDataObject(gameDataType = "products")]
    [CreateAssetMenu(fileName = "New Product Definition", menuName = "Rise of Industry/Product Definition")]
    [GameDataLoadedListener(2)]
    public class ProductDefinition : ScriptableObject, IGameDataObject, IGameDataLoadedListener
    {
        /// <summary>
        /// Built once on first access from the tags array; assigning a new array later does not
        /// rebuild it.
        /// </summary>
        private Tagsonomy<ProductTag> _tagsonomy;

        [Tooltip("Cannot be sold. Global market will ignore it.")]
        public bool endGameProduct;
        public bool disableContracts;

        /// <summary>
        /// Not serialized; zero until OnGameDataLoaded copies the Unity instance id into it.
        /// </summary>
        [NonSerialized]
        public int instanceId;

        [FormerlySerializedAs("ProductName")]
        public string productName;

        [SerializeField]
        [FormerlySerializedAs("category")]
        [GameDataObjectProperty(typeof(DataCategory), "productCategories")]
        private DataCategory _category;

        [GameDataObjectProperty(typeof(ProductDefinitionDataCategoryProvider))]
        public ProductDefinitionDataCategoryProvider categoryProvider;

        [GameDataObjectProperty(typeof(ProductTag))]
        public ProductTag[] tags;

        /// <summary>
        /// Null when there is no category.
        /// </summary>
        public string groupName => category?.categoryGroupName;

        /// <summary>
        /// Reads prefer the override from the category provider; the setter changes only the
        /// serialized category, which reads return only when no override exists.
        /// </summary>
        public DataCategory category
        {
            get
            {
                return _categoryOverride ? _categoryOverride : _category;
            }
            set
            {
                _category = value;
            }
        }

        /// <summary>
        /// Null when the category is a plain DataCategory rather than a ProductCategory.
        /// </summary>
        public ProductCategory productCategory => category as ProductCategory;

        public Sprite icon;
        public SVGImporter.SVGAsset svgIcon;
        public GameObject visualRepresentation;

        [GameDataObjectProperty(typeof(Formula))]
        public Formula price;

        /// <summary>
        /// Set only in OnGameDataLoaded; private without SerializeField, so Unity does not save it.
        /// </summary>
        private DataCategory _categoryOverride;

        /// <summary>
        /// Returns this so setup calls can be chained.
        /// </summary>
        public ProductDefinition SetVisualRepresentation(GameObject visualRepresentation)
        {
            this.visualRepresentation = visualRepresentation;
            return this;
        }

        public ProductDefinition SetIcon(Sprite icon)
        {
            this.icon = icon;
            return this;
        }

        private Tagsonomy<ProductTag> tagsonomy
        {
            get
            {
                return _tagsonomy ?? (_tagsonomy = new Tagsonomy<ProductTag>(tags));
            }
        }

        /// <summary>
        /// Checks if this product definition has given tag.
        /// </summary>
        /// <param name="tag">Tag to look for.</param>
        /// <returns>True, if product definition has the tag, false otherwise.</returns>
        public bool HasTag(ProductTag tag)
        {
            // Also true when the tag is only reached through implied tags.
            return tagsonomy.HasTag(tag);
        }

        /// <summary>
        /// Checks if given product definition has any of the given tags.
        /// </summary>
        /// <param name="tags"></param>
        /// <returns>true if given product has any of given tags</returns>
        public bool HasAnyTag(ProductTag[] tags)
        {
            // Expands this product's tags with everything they imply, then compares each against
            // the given array by reference; the given tags are not expanded. A product tagged
            // Steel that implies Metal matches [Metal], but one tagged Metal does not match
            // [Steel].
            foreach (ProductTag a in tagsonomy.GetTags())
            {
                foreach (ProductTag b in tags)
                {
                    if (a == b)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void OnGameDataLoaded()
        {
            // When no recipe settles a tier, the provider hands back the current category, which
            // then becomes the override.
            _categoryOverride = categoryProvider != null ? categoryProvider.GetOverrideCategory(this) : null;
            GameData.instance.UpdateObjectCategory<ProductDefinition>(this);
            // Must run before the first GetByInstanceId call, because that map is built once from
            // these cached ids.
            instanceId = GetInstanceID();
        }

        /// <summary>
        /// Built on first lookup and never rebuilt; Add throws if two definitions share an id.
        /// </summary>
        private static Dictionary<int, ProductDefinition> _instanceIdMap = null;
        public static ProductDefinition GetByInstanceId(int instanceId)
        {
            if (_instanceIdMap == null)
            {
                _instanceIdMap = new Dictionary<int, ProductDefinition>();
                var assets = GameData.instance.GetAssetsRO(typeof(ProductDefinition));

                foreach (ProductDefinition product in assets)
                {
                    _instanceIdMap.Add(product.instanceId, product);
                }
            }

            ProductDefinition definition;
            // Unknown ids leave definition null, which is returned.
            _instanceIdMap.TryGetValue(instanceId, out definition);
            return definition;
        }
    }
}
