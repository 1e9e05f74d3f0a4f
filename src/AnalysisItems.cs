/*
 * Serializable data holders for the analysis screens: four analysis item definitions whose monthly
 * and yearly values building views read, and a category entry that pairs a data category with an
 * icon and a default-selection flag.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public class AnalysisItems
    {
        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition upkeep;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition dispatchCost;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition produced;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition efficiency;
    }

    [Serializable]
    public class ProductionUICategory
    {
        public DataCategory dataCategory;
        public SVGImporter.SVGAsset icon;
        public bool selected; //selected by default
        /// <summary>
        /// Reads the name through dataCategory, so an entry with no category assigned cannot supply
        /// one.
        /// </summary>
        public string name => dataCategory.categoryName;
    }
}
