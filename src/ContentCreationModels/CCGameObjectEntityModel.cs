/*
 * Base for content models whose entity is a component on a GameObject. Construct makes an empty
 * object under the mod loader's prefab folder, adds the entity component and records it, and
 * subclass LoadData then fills that component. _LoadComponents reads a JSON array of type/object
 * entries, finds the content model registered for each component type, deserializes into it and
 * lets it fill a newly added component. ParseGameObject applies the same steps to a fresh child
 * object.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    public abstract class CCGameObjectEntityModel<T> : IContentCreationModel where T : MonoBehaviour
    {
        public string name;

        protected GameObject go;
        protected T obj;

        public abstract void LoadData();

        protected CCGameObjectEntityModel()
        {

        }

        public virtual void Construct(List<UnityEngine.Object> constructedObjects)
        {
            this.go = new GameObject();
            // The model's name field, read from JSON, becomes the GameObject name.
            this.go.name = this.name;
            this.go.transform.parent = ModLoader.instance.prefabFolder.transform;
            this.go.transform.localPosition = Vector3.zero;
            this.go.transform.localRotation = Quaternion.identity;
            this.go.transform.localScale = Vector3.one;
            this.obj = this.go.AddComponent<T>();
            constructedObjects.Add(this.obj);
        }

        public void LoadComponents(JArray components)
        {
            _LoadComponents(go, components);
        }

        protected void _LoadComponents(GameObject go, JArray components)
        {
            foreach (var comp in components)
            {
                var type = (string)comp["type"];
                // Type.GetType finds a type by plain name only in the calling assembly and the
                // core library, so other types need assembly-qualified names.
                var componentType = Type.GetType(type);
                if (componentType == null)
                    throw new InvalidOperationException($"Component type {type} could not be found!");
                var componentModelType = ContentCreationModelRegistry.GetComponentModelTypeFor(componentType);
                if (componentModelType == null)
                    throw new InvalidOperationException($"Content creation model for component type {componentType} could not be found!");
                var componentModel = (comp["object"].ToObject(componentModelType) as IContentCreationComponentModel);
                // Adds a component of the resolved type to the target object and passes it to the
                // deserialized model to fill.
                componentModel.LoadData(go.AddComponent(componentType));
            }
        }

        protected GameObject ParseGameObject(JArray components, string name, bool makeParentAndSetLocalPosRotToIdentity = true)
        {
            var newObj = new GameObject();
            newObj.name = name;
            // When false, the new object is left unparented with its default transform.
            if (makeParentAndSetLocalPosRotToIdentity)
            {
                newObj.transform.parent = this.go.transform;
                newObj.transform.localRotation = Quaternion.identity;
                newObj.transform.localPosition = Vector3.zero;
            }
            _LoadComponents(newObj, components);
            return newObj;
        }

        public virtual void Validate()
        {

        }

    }
}
