/*
 * Builds a Settlement entity from a prototype prefab rather than from authored components.
 * Construct clones the prototype from Resources, names it after the model, parents it under the
 * mod loader's prefab folder, registers its Settlement component and caches its
 * SettlementContractManager. LoadData then resolves the contract generator name onto that cached
 * manager, so Construct must run first.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(Settlement))]
    public class CCSettlementModel : CCGameObjectEntityModel<Settlement>
    {
        public string contractGenerator;

        private const string prototypeResourcePath = "Prototypes/SettlementPrototype";

        private SettlementContractManager contractManager;

        public override void Construct(List<Object> constructedObjects)
        {
            // prototype and go refer to the same clone; go is the field the base class exposes.
            var prototype = go = Object.Instantiate(Resources.Load<GameObject>(prototypeResourcePath));
            go.name = name;

            // Setting parent keeps the world position, so the local transform is reset to put the
            // clone exactly at the folder's origin.
            prototype.transform.parent = ModLoader.instance.prefabFolder.transform;
            prototype.transform.localPosition = Vector3.zero;
            prototype.transform.localRotation = Quaternion.identity;
            prototype.transform.localScale = Vector3.one;

            constructedObjects.Add(prototype.GetComponent<Settlement>());
            contractManager = prototype.GetComponent<SettlementContractManager>();
        }

        public override void LoadData()
        {
            // contractManager is only set in Construct, so this throws if LoadData runs without
            // it.
            contractManager.contractGenerator = ContentCreationUtil.ResolveGameDataAsset<ContractGenerator>(contractGenerator);
        }
    }
}
