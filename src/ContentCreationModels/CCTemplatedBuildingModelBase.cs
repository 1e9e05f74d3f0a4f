/*
 * Base for buildings cloned from a template prefab supplied by GetTemplate. Construct replaces the
 * base empty-object setup: it clones the template, takes the clone's existing Building component,
 * places the clone under the prefab folder with an identity local transform, and records it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    public abstract class CCTemplatedBuildingModelBase : CCBuildingModelBase
    {
        protected CCTemplatedBuildingModelBase() : base()
        {

        }

        protected abstract Building GetTemplate();

        public override void Construct(List<UnityEngine.Object> constructedObjects)
        {
            this.go = GameObject.Instantiate(GetTemplate().gameObject);
            this.obj = this.go.GetComponent<Building>();
            this.go.transform.parent = ModLoader.instance.prefabFolder.transform;
            this.go.transform.localPosition = Vector3.zero;
            this.go.transform.localRotation = Quaternion.identity;
            this.go.transform.localScale = Vector3.one;
            constructedObjects.Add(this.obj);
            this.go.name = name;
        }
    }
}
