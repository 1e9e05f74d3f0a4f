/*
 * Maps authored end-game condition data onto a ProductSoldEndGameCondition asset. LoadData
 * resolves the product name to a ProductDefinition and copies amount and description unchanged.
 */
using BehaviorDesigner.Runtime.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(ProductSoldEndGameCondition))]
    public class CCProductRealizedEndGameConditionModel : CCSingleSOModel<ProductSoldEndGameCondition>
    {
        public string product;
        /// <summary>
        /// Stays 1 when the JSON omits amount, because Newtonsoft only overwrites fields that are
        /// present.
        /// </summary>
        public int amount = 1;
        public string description;

        public override void LoadData()
        {
            obj.product = ContentCreationUtil.ResolveGameDataAsset<ProductDefinition>(product);
            obj.amount = amount;
            obj.description = description;
        }
    }
}
