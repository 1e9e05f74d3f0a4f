/*
 * Builds lookup tables linking products, recipes and the buildings that can run them once game
 * data has loaded, and answers queries against those tables. Initialize first maps each recipe to
 * every building whose RecipeUser offers it. It then creates one node per product, listing the
 * recipes that produce it, the recipes that consume it and the buildings able to produce it.
 * Recipes flagged excludeInRecipeGraph are left out of the nodes but not out of the
 * recipe-to-building map. The query methods log an error and return default for unknown keys, and
 * the shared instance is fetched lazily as the first RecipeDatabase asset in game data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Recipe Database")]
    [GameDataLoadedListener(int.MinValue)]
    public class RecipeDatabase : ScriptableObject, IGameDataLoadedListener
    {
        static RecipeDatabase _singletonInstance;

        // The values this Dictionary returns are places in the graph
        // The graph spans the recipe-product network
        private LinkedList<GraphNode> _graph;
        private Dictionary<ProductDefinition, GraphNode> _nodeMappings;
        private Dictionary<Recipe, List<Building>> _recipeBuildingMappings;

        public static RecipeDatabase instance
        {
            get
            {
                // Unity's null check also treats a destroyed asset as missing, so the instance is
                // looked up again in that case.
                if (!_singletonInstance)
                {
                    _singletonInstance = (RecipeDatabase)GameData.instance.GetAssetsRO(typeof(RecipeDatabase))[0];
                }

                return _singletonInstance;
            }
        }

        /// <summary>
        /// Returns the recipes whose result contains the product; an unknown product logs an error
        /// and returns default.
        /// </summary>
        public ReadOnlyList<Recipe> GetRecipes(ProductDefinition product)
        {
            GraphNode node;
            if (!_nodeMappings.TryGetValue(product, out node))
            {
                Debug.LogError("Recipe query for unkown product " + product);
                return default(ReadOnlyList<Recipe>);
            }

            return new ReadOnlyList<Recipe>(node.originatingFrom);
        }

        /// <summary>
        /// Returns the recipes that list the product among their ingredients.
        /// </summary>
        public ReadOnlyList<Recipe> GetRecipesWhereProductIsUsed(ProductDefinition product)
        {
            GraphNode node;
            if (!_nodeMappings.TryGetValue(product, out node))
            {
                Debug.LogError("Recipe query for unkown product " + product);
                return default(ReadOnlyList<Recipe>);
            }

            return new ReadOnlyList<Recipe>(node.usedIn);
        }

        public ReadOnlyList<Building> GetOriginsOfRecipe(Recipe recipe)
        {
            List<Building> buildings = null;
            if (!_recipeBuildingMappings.TryGetValue(recipe, out buildings))
            {
                Debug.LogError("Origin of recipe queried for unkown recipe " + recipe);
                return default(ReadOnlyList<Building>);
            }

            return new ReadOnlyList<Building>(buildings);
        }
        
        public ReadOnlyList<Building> GetOriginsOfProduct(ProductDefinition product)
        {
            GraphNode node;
            if (!_nodeMappings.TryGetValue(product, out node))
            {
                Debug.LogError("Recipe query for unkown product " + product);
                return default(ReadOnlyList<Building>);
            }

            return new ReadOnlyList<Building>(node.originBuildings);
        }

        public int GetRecipeTier(Recipe recipe)
        {
            return recipe.tier;
        }

        /// <summary>
        /// Each call rebuilds every table from scratch and drops earlier results.
        /// </summary>
        public void OnGameDataLoaded()
        {
            Initialize();
        }

        void Initialize()
        {
            _graph = new LinkedList<GraphNode>();
            _nodeMappings = new Dictionary<ProductDefinition, GraphNode>();
            _recipeBuildingMappings = new Dictionary<Recipe, List<Building>>();

            var stopwatch = Stopwatch.StartNew();
            // First pass: each recipe offered by a building's RecipeUser is mapped to that
            // building. A building that lists the same recipe twice is added twice, and null
            // entries are logged and skipped.
            foreach (var asset in GameData.instance.GetAssetsRO(typeof(Building)))
            {
                var building = asset as Building;
                var recipeUser = building.GetComponent<RecipeUser>();
                
                if (recipeUser != null)
                {
                    foreach (Recipe recipe in recipeUser.availableRecipes)
                    {
                        if (Utils.IsNull(recipe))
                        {
                            Debug.LogError("Null recipe on " + recipeUser);
                            continue;
                        }
                        
                        List<Building> buildings = null;
                        if (!_recipeBuildingMappings.TryGetValue(recipe, out buildings))
                        {
                            buildings = new List<Building>();
                            _recipeBuildingMappings.Add(recipe, buildings);
                        }

                        buildings.Add(building);
                    }
                }
            }

            stopwatch.Stop();
            Debug.Log("Recipe database building parse: " + stopwatch.Elapsed.TotalMilliseconds);

            stopwatch = Stopwatch.StartNew();
            // The full pooled list goes back to the pool right after filtering, and the filtered
            // list goes back at the end.
            var recipes = ListPool<Recipe>.Get();
            GameData.instance.GetAssets(recipes);
            var recipesToBeUsed = ListPool<Recipe>.Get();
            foreach (var recipe in recipes) 
            {
                if (recipe.excludeInRecipeGraph)
                {
                    continue;
                }

                recipesToBeUsed.Add(recipe);
            }
            ListPool<Recipe>.Return(recipes);
            recipes = recipesToBeUsed;
            
            foreach (var asset in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
            {
                var product = asset as ProductDefinition;

                // CreateGraphNode uses Dictionary.Add, so a product that appears twice among the
                // assets throws.
                var node = CreateGraphNode(product);

                foreach (var recipe in recipes)
                {
                    // A count above zero means the product appears in the recipe; a recipe that
                    // both consumes and yields the product lands in both lists.
                    if (recipe.ingredients.Count(product) > 0)
                    {
                        node.usedIn.Add(recipe);
                    }

                    if (recipe.result.Count(product) > 0)
                    {
                        node.originatingFrom.Add(recipe);
                    }
                }

                // Relies on _recipeBuildingMappings from the first pass. Every building that can
                // run any producing recipe is added, so a building with two recipes for this
                // product appears twice.
                node.originBuildings.AddRange(node.originatingFrom.SelectMany(r => GetOriginsOfRecipe(r)));
            }
            
            ListPool<Recipe>.Return(recipes);
            stopwatch.Stop();
            
            Debug.Log("Recipe database graph parse: " + stopwatch.Elapsed.TotalMilliseconds);
        }

        GraphNode CreateGraphNode(ProductDefinition product)
        {
            var node = new GraphNode { product = product };
            // Adding at the front leaves _graph in the reverse order of node creation.
            _graph.AddFirst(node);
            _nodeMappings.Add(product, node);

            return node;
        }

        private class GraphNode
        {
            public ProductDefinition product;
            public List<Recipe> originatingFrom;
            public List<Recipe> usedIn;
            public List<Building> originBuildings;

            public GraphNode()
            {
                originatingFrom = new List<Recipe>();
                usedIn = new List<Recipe>();
                originBuildings = new List<Building>();
            }

            /// <summary>
            /// A product that no kept recipe produces counts as a raw resource, and one that no
            /// kept recipe consumes counts as an end product.
            /// </summary>
            public bool isRawResource => originatingFrom.Count <= 0;

            public bool isEndProduct => usedIn.Count <= 0;
        }
    }
}
