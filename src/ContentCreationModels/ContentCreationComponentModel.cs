/*
 * Base for the per-component loaders. LoadData takes an untyped UnityEngine.Object, casts it to
 * the model's component type and passes it to each subclass's _LoadData. The attribute ties a
 * model class to the component type it configures.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{

    public class ContentCreationComponentModelAttribute : Attribute
    {
        public Type componentType;
    }

    public abstract class ContentCreationComponentModel<T> : IContentCreationComponentModel where T : Component
    {
        protected abstract void _LoadData(T component);

        
        /// <summary>
        /// The cast uses as, so an object of the wrong type reaches _LoadData as null.
        /// </summary>
        public void LoadData(UnityEngine.Object component)
        {
            _LoadData(component as T);
        }

        /// <summary>
        /// Picks the component at index among those of type TQueried on the same GameObject. Any
        /// index outside 0 to Length-1 gives null instead of throwing.
        /// </summary>
        protected TQueried GetComponentByIndex<TQueried>(T component, int index) where TQueried : class
        {
            var queried = component.GetComponents<TQueried>();

            if (index >= 0 && index < queried.Length)
            {
                return queried[index];
            }
            else return null;

        }
    }
}
