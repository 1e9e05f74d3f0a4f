/*
 * Copies contract generation settings onto a ContractGenerator asset: the duration, price change
 * and difficulty ranges, the penalty share, the product cache update time and the name template.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ContractGenerator))]
    public class CCContractGeneratorModel : CCSingleSOModel<ContractGenerator>
    {
        public string[] ignoreCategoryFilter;
        public string[] ignoreProductFilter;
        /// <summary>
        /// These initializers supply the values whenever JSON omits a field, because
        /// deserialization starts from a new instance.
        /// </summary>
        public RangedInt durationRange = new RangedInt(90, 180);
        public RangedFloat priceChangeRange = new RangedFloat(1.5f, 3f);
        public float penaltyPercentage = 0.5f;
        public RangedFloat contractDifficulty = new RangedFloat(1f, 1f);
        public float productCacheUpdateTime = 10f;
        public string nameTemplate;

        public override void LoadData()
        {
            obj.durationRange = durationRange;
            obj.priceChangeRange = priceChangeRange;
            obj.penaltyPercentage = penaltyPercentage;
            obj.contractDifficulty = contractDifficulty;
            obj.productCacheUpdateTime = productCacheUpdateTime;
            obj.nameTemplate = nameTemplate;
        }
    }
}
