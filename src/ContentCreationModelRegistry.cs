/*
 * Keeps two lookup tables built by reflection: entity types to their content creation model types,
 * and component types to their component model types. The static constructor scans this assembly,
 * and ScanAssembly can add more assemblies. An IContentCreationModel type is registered from its
 * ContentCreationModelAttribute and an IContentCreationComponentModel type from its
 * ContentCreationComponentModelAttribute; one type may land in both tables. Lookups match the
 * exact type and return null when nothing is registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectAutomata.ContentCreationModels;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
    public static class ContentCreationModelRegistry
    {
        /// <summary>
        /// One table entry: type is the entity or component type, and modelType is the model class
        /// registered for it.
        /// </summary>
        public struct CCMInfo
        {
            public Type type;
            public Type modelType;
        }

        /// <summary>
        /// Maps entity type to model type; a model is entered only if it has an entity type and
        /// registerLookup left true.
        /// </summary>
        private static Dictionary<Type, Type> contentCreationModels;
        private static Dictionary<Type, Type> contentCreationComponentModels;

        private static HashSet<Assembly> scannedAssemblies;

        static ContentCreationModelRegistry()
        {
            contentCreationModels = new Dictionary<Type, Type>();
            contentCreationComponentModels = new Dictionary<Type, Type>();
            scannedAssemblies = new HashSet<Assembly>();

            contentCreationModels.Clear();
            contentCreationComponentModels.Clear();
            ScanAssembly(typeof(ContentCreationModelRegistry).Assembly);
        }

        public static void ScanAssembly(Assembly asm)
        {
            foreach (var type in asm.GetTypes())
            {
                if (typeof(IContentCreationModel).IsAssignableFrom(type))
                {
                    if (ReflectionHelper.GetAttribute(type, typeof(ContentCreationModelAttribute), false) is
                        ContentCreationModelAttribute attrib)
                    {
                        var entityType = attrib.entityType;
                        // A model with registerLookup false, such as CCBuildingBlankModel, stays
                        // out of the table. It therefore neither claims its entity type nor
                        // collides in Add, which throws on a duplicate key.
                        if (entityType != null && attrib.registerLookup)
                        {
                            contentCreationModels.Add(entityType, type);
                        }
                    }
                }

                if (typeof(IContentCreationComponentModel).IsAssignableFrom(type))
                {
                    if (ReflectionHelper.GetAttribute(type, typeof(ContentCreationComponentModelAttribute), false) is
                        ContentCreationComponentModelAttribute attrib)
                    {
                        var componentType = attrib.componentType;
                        if (componentType != null)
                        {
                            // Add throws if two component models name the same component type.
                            contentCreationComponentModels.Add(componentType, type);
                        }
                    }
                }
            }
        }

        public static List<CCMInfo> GetAllModels()
        {
            // Returns a new list on each call, so callers may change it without touching the
            // registry.
            return contentCreationModels.Select(kvp => new CCMInfo()
                {modelType = kvp.Value, type = kvp.Key}).ToList();
        }

        public static List<CCMInfo> GetAllComponentModels()
        {
            return contentCreationComponentModels.Select(kvp => new CCMInfo()
                {modelType = kvp.Value, type = kvp.Key}).ToList();
        }

        public static Type GetComponentModelTypeFor<T>() where T : Object
        {
            return GetComponentModelTypeFor(typeof(T));
        }

        public static Type GetComponentModelTypeFor(Type type)
        {
            Type result = null;
            // Exact match only: a subclass of a registered component type gets null.
            if (contentCreationComponentModels.TryGetValue(type, out result))
            {
                return result;
            }

            return null;
        }

        public static Type GetEntityTypeForModel(Type type)
        {
            // Reads straight from the attribute, so this also works for models kept out of the
            // lookup table.
            if (ReflectionHelper.GetAttribute(type, typeof(ContentCreationModelAttribute), false) is
                ContentCreationModelAttribute attrib)
            {
                return attrib.entityType;
            }

            Debug.LogError($"Tried getting entity type for invalid content creation model type {type}");
            return null;
        }

        public static Type GetModelTypeFor<T>() where T : Object
        {
            return GetModelTypeFor(typeof(T));
        }

        public static Type GetModelTypeFor(Type type)
        {
            Type result = null;
            if (contentCreationModels.TryGetValue(type, out result))
            {
                return result;
            }

            return null;
        }
    }
}
