/*
 * Registers TechTreeEffectCollection as a GameObject entity model whose LoadData copies no
 * authored fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(TechTreeEffectCollection))]
    public class CCTechTreeEffectCollectionModel : CCGameObjectEntityModel<TechTreeEffectCollection>
    {
        public override void LoadData()
        {
            
        }

    }
}
