/*
 * Copies a shop model's values onto a Shop component in _LoadData. String fields hold names that
 * ContentCreationUtil resolves into a Formula, ProductTag assets and a NotificationSpecification,
 * while numbers and flags are copied unchanged. The sold suppression keeps ValidateModel from
 * reporting a target field named sold.
 */
using UnityEngine;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    [CCMValidationSupressMissingFields("sold")]
    [ContentCreationComponentModel(componentType=typeof(ProjectAutomata.Shop))]
    public class CCCShopModel: ContentCreationComponentModel<Shop>
    {
        public string demandFormula;
        public string[] soldTags;
        public int maxProducts = 9;
        public float defaultModifier;
        public bool updatePriceModifiers;
   		public int minDaysBetweenPriceUpdates=45;
    	public int maxDaysBetweenPriceUpdates=90; 
        public string mostDemandedProductChangedNotificaation;

        public int demandModifier;
        
        protected override void _LoadData(Shop component)
        {
            component.demandFormula = ContentCreationUtil.ResolveGameDataAsset<Formula>(demandFormula);
            // ToArray hands the component an array built from the resolved tags for the names in
            // soldTags.
            component.soldTags = ContentCreationUtil.ResolveGameDataAssets<ProductTag>(soldTags).ToArray();
            component.maxProducts = maxProducts;
            component.defaultModifier = defaultModifier;
            component.updatePriceModifiers=updatePriceModifiers;
            // The day pair is copied as given; no check here keeps the minimum at or below the
            // maximum.
            component.minDaysBetweenPriceUpdates = minDaysBetweenPriceUpdates;
            component.maxDaysBetweenPriceUpdates = maxDaysBetweenPriceUpdates;
            
            component.mostDemandedProductChangedNotificaation=ContentCreationUtil.ResolveGameDataAsset<NotificationSpecification>(mostDemandedProductChangedNotificaation);
            component.demandModifier = demandModifier;
        }     
    }
}
