/*
 * Builds a building panel module from a content prefab and fills its name, icon, order and the
 * rules that decide which buildings show it. Construct clones the prefab instead of creating an
 * empty object, and LoadData turns each JSON rule into the panel's own rule type.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(BuildingPanelModule))]
    public class CCBuildingPanelModuleModel : CCGameObjectEntityModel<BuildingPanelModule>
    {
        public string moduleName;

        public ModuleTypeRule[] typeRules;

        public ModulePrefabRule[] prefabRules;

        public string icon;

        public int uiOrder;

        public string contentPrefab;

        /// <summary>
        /// Shared by both rule kinds; each Get copies this flag into the rule it builds.
        /// </summary>
        public class ModuleRule
        {
            public bool onlyPlayerOwned;
        }

        public class ModuleTypeRule : ModuleRule
        {
            public string typeName;

            public bool typeInheritance;

            public BuildingPanelModule.ModuleTypeRule Get()
            {
                var cc = new BuildingPanelModule.ModuleTypeRule();
                cc.onlyPlayerOwned = onlyPlayerOwned;
                cc.typeName = typeName;
                cc.typeInheritance = typeInheritance;
                return cc;
            }
        }

        public class ModulePrefabRule : ModuleRule
        {
            public string prefab;

            public BuildingPanelModule.ModulePrefabRule Get()
            {
                var cc = new BuildingPanelModule.ModulePrefabRule();
                cc.onlyPlayerOwned = onlyPlayerOwned;
                // The prefab name is resolved to a Building in game data when the rule is built.
                cc.prefab = ContentCreationUtil.ResolveGameDataAsset<Building>(prefab);
                return cc;
            }
        }


        public override void Construct(List<UnityEngine.Object> constructedObjects)
        {
            var content = ContentCreationUtil.ResolveAsset<GameObject>(contentPrefab);
            this.go = GameObject.Instantiate(content);
            // Reuses the prefab's name, so the clone does not keep the "(Clone)" suffix Unity
            // adds.
            this.go.name = content.name;
            // Passing false keeps the prefab's local transform values instead of preserving the
            // clone's world position.
            this.go.transform.SetParent(ModLoader.instance.prefabFolder.transform, false);
            this.obj = this.go.AddComponent<BuildingPanelModule>();

            constructedObjects.Add(this.obj);
        }

        public override void LoadData()
        {
            this.obj.moduleName = moduleName;
            // Missing rule arrays become empty lists, so the module always ends up with non-null
            // rule lists.
            this.obj.typeRules = typeRules?.Select(x => x.Get()).ToList() ?? new List<BuildingPanelModule.ModuleTypeRule>();
            this.obj.prefabRules = prefabRules?.Select(x => x.Get()).ToList() ?? new List<BuildingPanelModule.ModulePrefabRule>();
            this.obj.icon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(icon);
            this.obj.uiOrder = uiOrder;
        }
    }

}
