/*
 * Maps product and building tags to display names from two serialized arrays, building one lookup
 * on first need and falling back to the tag's own name when a tag has no entry.
 */
using System.Collections.Generic;
using System;

namespace ProjectAutomata
{
    [Serializable]
    public class TagNamesMap
    {
        [Serializable]
        public class ProductTagNameMapping
        {
            [GameDataObjectProperty(typeof(ProductTag))]
            public ProductTag tag;
            public string name;
        }

        [Serializable]
        public class BuildingTagNameMapping
        {
            [GameDataObjectProperty(typeof(BuildingTag))]
            public BuildingTag tag;
            public string name;
        }

        public ProductTagNameMapping[] products;
        public BuildingTagNameMapping[] buildings;

        /// <summary>
        /// Keyed by the tag objects of both kinds; a tag listed twice keeps the name from its last
        /// entry, with buildings read after products.
        /// </summary>
        private readonly IDictionary<object, string> _mappings = new Dictionary<object, string>();

        public TagNamesMap()
        {
        }

        public void Initialize()
        {
            foreach (var product in products)
            {
                _mappings[product.tag] = product.name;
            }

            foreach (var building in buildings)
            {
                _mappings[building.tag] = building.name;
            }
        }

        public string GetTagName<T>(Tag<T> tag) where T : Tag<T>
        {
            // Builds the lookup lazily; if both arrays are empty the map stays empty and is
            // rebuilt on every call.
            if (_mappings.Count == 0)
            {
                Initialize();
            }

            string tagName;
            // A tag with no mapped name shows its own name.
            if (!_mappings.TryGetValue(tag, out tagName))
            {
                return tag.name;
            }

            return tagName;
        }
    }
}
