using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// Definition/description/recipe for a product.
    /// </summary>
    [CreateAssetMenu(fileName = "New Recipe", menuName = "Rise of Industry/Recipe")]
    [SavegameGameDataObject(gameDataType = "recipes")]
    [GameDataLoadedListener(INIT_EXECUTION_ORDER)]
    public class Recipe : ScriptableObject, IGameDataLoadedListener
    {
        /// <summary>
        /// Runs before product definitions, which use order 2.
        /// </summary>
        public const int INIT_EXECUTION_ORDER = 1;

        /// <summary>
        /// Title or name of this recipe.
        /// </summary>
        public string Title;
        public SVGImporter.SVGAsset SvgIcon;
        /// <summary>
        /// Ingredients needed to run one cycle of this recipe.
        /// </summary>
        public ProductList ingredients;
        /// <summary>
        /// Result of one cycle of this recipe.
        /// </summary>
        public ProductList result;
        public bool excludeInRecipeGraph;
        /// <summary>
        /// Total time taken to complete one cycle of this recipe.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("gameDays")]
        private float _gameDays;
        [GameDataObjectProperty(typeof(Formula))]
        public Formula gameDaysFormula;

        [GameDataObjectProperty(typeof(Building))]
        public Building[] requiredModules;

        [FormerlySerializedAs("waterResources")]
        public bool usedByWaterResourceHarvester;

        /// <summary>
        /// First ingredient of this recipe.
        /// </summary>
        public ProductDefinition firstIngredient
        {
            get
            {
                // Throws if the list has no entries.
                return ingredients.entries[0].definition;
            }
        }

        /// <summary>
        /// First result of this recipe.
        /// </summary>
        public ProductDefinition firstResult
        {
            get
            {
                return result.entries[0].definition;
            }
        }

        private float _gameDaysEasyChains = -1f;

        /// <summary>
        /// Game days taken to complete one cycle of this recipe.
        /// </summary>
        public float gameDays
        {
            get
            {
                // With easy chains on, the time is rounded to 15-day steps, computed on first use
                // and then cached.
                if (GameParametersManager.instance && GameParametersManager.instance.difficulty.easyChains)
                {
                    if (_gameDaysEasyChains < 0f)
                        CalculateEasyChainsGameDays();

                    return _gameDaysEasyChains;
                }

                return _gameDays;
            }
            set
            {
                _gameDays = value;
                CalculateEasyChainsGameDays();
            }
        }



        /// <summary>
        /// Always the unrounded value, so prices do not depend on the easy-chains setting.
        /// </summary>
        public float gameDaysForPriceCalculation
        {
            get
            {
                return _gameDays;
            }
        }

        private void CalculateEasyChainsGameDays()
        {
            // Rounds to the nearest multiple of 15 with a minimum of 15. For example, 22 becomes
            // 15, 23 becomes 30 and 5 becomes 15.
            _gameDaysEasyChains = Mathf.Round(_gameDays / 15f) * 15f;

            if (_gameDaysEasyChains < 15f) // Cannot go lower than 15 days
                _gameDaysEasyChains = 15f;
        }

        /// <summary>
        /// Real time taken to complete one cycle of this recipe in seconds.
        /// </summary>
        public float realTime
        {
            get
            {
                return gameDays * TimeManager.instance.secondsPerDay;
            }
        }

        public int tier
        {
            get;
            set;
        }

        public bool IsSuitableModule(Module module)
        {
            // Only the first required module is checked. An empty list accepts any module.
            return requiredModules.Length == 0 || requiredModules[0] == module.building.prefab;
        }

        /// <summary>
        /// A formula, when present, replaces the serialized days. It writes the field directly, so
        /// any cached easy-chains value computed earlier stays the same.
        /// </summary>
        public void OnGameDataLoaded()
        {
            if (gameDaysFormula)
            {
                RecipeTimeFormulaArguments vars = new RecipeTimeFormulaArguments(this);
                _gameDays = (float)gameDaysFormula.Evaluate(vars);
            }
        }
    }
}
