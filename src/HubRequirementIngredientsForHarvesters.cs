namespace ProjectAutomata
{
    /// <summary>
    /// Checks if the hub has all the ingredients available for the recipe named in the harvesters.
    /// </summary>
    public class HubRequirementIngredientsForHarvesters : BuildingRequirement
    {
        private GathererHub _hub;
        private IProductStorage _hubStorage;

        protected override void Awake()
        {
            base.Awake();

            _hub = GetComponent<GathererHub>();
            // The storage reference is taken once in Awake.
            _hubStorage = _hub.productStorage;
        }

        public override bool IsRequirementMet()
        {
            var recipe = _hub.currentRecipe;
            // Without a recipe the requirement counts as met; otherwise every ingredient must be
            // in the hub's storage.
            return !recipe || StorageHelper.ContainsAll(_hubStorage, recipe.ingredients);
        }
    }
}
