/*
 * Base for models that produce a single ScriptableObject. Construct creates the T instance, names
 * it via GetScriptableObjectName, stores it in obj and adds it to the caller's list. Subclass
 * LoadData methods then fill obj, so Construct must come first. LoadComponents and Validate do
 * nothing here.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    public abstract class CCSingleSOModel<T> : IContentCreationModel where T : ScriptableObject {
        public string name;

        public abstract void LoadData();

        protected T obj;

        public void Construct(List<UnityEngine.Object> constructedObjects)
        {
            obj = ScriptableObject.CreateInstance<T>();
            obj.name = GetScriptableObjectName();
            constructedObjects.Add(obj);
        }

        /// <summary>
        /// Defaults to name; the scenario model overrides it to return id instead.
        /// </summary>
        protected virtual string GetScriptableObjectName()
        {
            return name;
        }

        public void LoadComponents(JArray components)
        {
        }

        public virtual void Validate()
        {
            
        }
    }
}
