/*
 * Builds a TierModule's tier list from content data. Each data TierConfig becomes the runtime
 * TierModule.TierConfig through Get(). That copies the cost multiplier and movement coefficient,
 * and converts each VisualizationReplacement into a pair of GameObject assets resolved by name.
 * Tier order in the data is the order on the component.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(TierModule))]
    public class CCCTierModuleModel : ContentCreationComponentModel<TierModule>
    {
        /// <summary>
        /// Data form of one tier. Get() turns its replacement list into runtime objects.
        /// </summary>
        [Serializable]
        public class TierConfig
        {
            public VisualizationReplacement[] replacements;
            public double costMultiplier;
            public float movementCoefficient;

            public TierModule.TierConfig Get()
            {
                TierModule.TierConfig result = new TierModule.TierConfig();

                result.costMultiplier = costMultiplier;
                // Each replacement is converted in order. A null replacements array makes Select
                // throw.
                result.replacements = replacements.Select(r => r.Get()).ToArray();
                result.movementCoefficient = movementCoefficient;

                return result;
            }
        }

        [Serializable]
        public class VisualizationReplacement
        {
            public string obj;
            public string replacement;

            /// <summary>
            /// Resolves both names as GameObject assets. Each pair names the object and the object
            /// to use in its place.
            /// </summary>
            public TierModule.VisualizationReplacement Get()
            {
                TierModule.VisualizationReplacement result = new TierModule.VisualizationReplacement();

                result.obj = ContentCreationUtil.ResolveAsset<GameObject>(obj);
                result.replacement = ContentCreationUtil.ResolveAsset<GameObject>(replacement);

                return result;
            }
        }

        public TierConfig[] tiers;

        protected override void _LoadData(TierModule component)
        {
            // The tiers array must not be null. Select preserves order, so index 0 in the data is
            // index 0 on the component.
            component.tiers = tiers.Select(t => t.Get()).ToArray();
        }
    }
}
