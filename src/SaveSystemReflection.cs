/*
 * Scans every type in the loaded assemblies once, sorts each type marked with a savegame attribute
 * into one of four reflection caches (manager, entity, entity component, special serialized), and
 * records game data attributes in a separate cache. InitializeReflectionData builds all caches by
 * calling InitializeReflectionDataForType for every type, then sets a flag so later calls return
 * at once. The Get methods are lookups into those caches. The manager, entity, entity component
 * and combined getters call InitializeReflectionData first, so the first such lookup triggers the
 * scan. Each cached info object has its message methods resolved through ReflectMessages before it
 * is stored.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;
using UnityEngine.Profiling;

namespace ProjectAutomata {
    public static class SaveSystemReflection {
        #region Reflection Data Cache

        // Contains all reflection data for manager objects marked by `SavegameManagerObjectAttribute` indexed by their type
        private static Dictionary<Type, ManagerReflectionInfo> managerTypes;
        // Contains all reflection data for entity objects marked by `SavegameEntityObjectAttribute` indexed by their type
        private static Dictionary<Type, EntityReflectionInfo> entityTypes;
        // Contains all reflection data for entity components marked by `SavegameEntityComponentAttribute` indexed by their type
        private static Dictionary<Type, EntityComponentReflectionInfo> entityComponentTypes;
        // Contains all reflection data for gamedata objects marked by `SavegameGameDataObjectAttribute` indexed by game data type
        private static Dictionary<Type, SavegameGameDataObjectAttribute> gameDataTypes;
        // Contains all reflection data for savegame special serialized types indexed by their type
        private static Dictionary<Type, SpecialSerializedReflectionInfo> specialSerializedTypes;

        /// <summary>
        /// Maps each manager type to the queue value of its SavegameManagerObjectAttribute; only
        /// manager types are added here.
        /// </summary>
        private static Dictionary<Type, int> typeQueues;

        /// <summary>
        /// Set only after the whole scan finishes, so a scan that throws part way leaves it false
        /// and the next call starts over with fresh dictionaries.
        /// </summary>
        private static Boolean reflectionDataWasInitialized = false;

        #region Get reflection data

        /// <summary>
        /// Returns null for a type that isn't a manager, because TryGetValue leaves info at its
        /// default null on a miss.
        /// </summary>
        public static ManagerReflectionInfo GetManagerReflectionInfo(Type t) {
            InitializeReflectionData ();
            ManagerReflectionInfo info = null;
            managerTypes.TryGetValue (t, out info);
            return info;
        }

        public static EntityReflectionInfo GetEntityReflectionInfo(Type t) {
            InitializeReflectionData ();
            EntityReflectionInfo info = null;
            entityTypes.TryGetValue (t, out info);
            return info;
        }

        public static EntityComponentReflectionInfo GetEntityComponentReflectionInfo(Type t) {
            InitializeReflectionData ();
            EntityComponentReflectionInfo info = null;
            entityComponentTypes.TryGetValue (t, out info);
            return info;
        }

        /// <summary>
        /// Reads gameDataTypes without calling InitializeReflectionData, so the caches must already
        /// be built before this is called; returns null for unmarked types.
        /// </summary>
        public static SavegameGameDataObjectAttribute GetGameDataAttribute(Type t) {
            SavegameGameDataObjectAttribute attribute = null;
            if (!gameDataTypes.TryGetValue (t, out attribute))
                return null;
            return attribute;
        }
        
        /// <summary>
        /// Has the same precondition as GetGameDataAttribute: the caches must already exist, since
        /// this does not call InitializeReflectionData.
        /// </summary>
        public static SpecialSerializedReflectionInfo GetSpecialSerializedReflectionInfo(Type t) {
            SpecialSerializedReflectionInfo info = null;
            if (!specialSerializedTypes.TryGetValue (t, out info))
                return null;
            return info;
        }

        // returns the reflection data in category manager, entity, entity component of this type
        public static ReflectionInfo GetReflectionInfo(Type t) {
            InitializeReflectionData ();
            ManagerReflectionInfo managerInfo = GetManagerReflectionInfo(t);
            EntityReflectionInfo entityInfo = GetEntityReflectionInfo(t);
            EntityComponentReflectionInfo entityComponentInfo = GetEntityComponentReflectionInfo(t);

            // Checked in the order manager, entity, entity component.
            // InitializeReflectionDataForType puts a type into at most one of these caches, so at
            // most one of the three is non-null. Special serialized types are not looked up here
            // and yield null.
            if (managerInfo != null)
                return managerInfo;
            else if (entityInfo != null)
                return entityInfo;
            else if (entityComponentInfo != null)
                return entityComponentInfo;
            return null;
        }

        #endregion

        #region reflection code
        /// <summary>
        /// Manager types return their attribute's queue. Every other type, or one not yet scanned,
        /// gets 100, the same value the attribute uses by default. The caches must already exist.
        /// </summary>
        public static int GetTypeQueue(Type type) {
            int queue;
            if (!typeQueues.TryGetValue (type, out queue))
                queue = 100;
            return queue;
        }

        /// <summary>
        /// The else-if chain makes the categories exclusive and ordered: a type with both a manager
        /// and an entity attribute is cached only as a manager. The game data check at the end is
        /// independent, so a type can be, say, both an entity and a game data object. Calling this
        /// twice for one type throws from Dictionary.Add.
        /// </summary>
        public static void InitializeReflectionDataForType(Type type) {
            SavegameManagerObjectAttribute managerAttr = ReflectionHelper.GetAttribute (type, typeof(SavegameManagerObjectAttribute), true) as SavegameManagerObjectAttribute;
            if (managerAttr != null) {
                List<FieldInfo> serializedFields = new List<FieldInfo> ();
                FieldInfo entityListField = null;

                // Takes instance fields only, public and non-public. A field with both the
                // serialized and the entity list attribute counts only as serialized, because of
                // the else.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance)) {
                    if (ReflectionHelper.HasAttribute (field, typeof(SavegameSerializedAttribute), true))
                        serializedFields.Add (field);
                    else if (ReflectionHelper.HasAttribute (field, typeof(SavegameEntityListAttribute), true)) {
                        // A second entity list field is reported but still overwrites the first,
                        // so the last field returned by GetFields wins.
                        if (entityListField != null) {
                            UnityEngine.Debug.LogError ("Entity list field attribute used twice on " + type + " field " + field.Name);
                        }
                        entityListField = field;
                    }
                }

                var managerInfo = new ManagerReflectionInfo () {
                    attribute = managerAttr,
                    entityListField = entityListField,
                    serializedFields = serializedFields.ToArray (),
                    type = type
                };
                managerInfo.ReflectMessages ();
                managerTypes.Add (type, managerInfo);
                typeQueues.Add (type, managerAttr.queue);
            } else if (ReflectionHelper.HasAttribute (type, typeof(SavegameEntityObjectAttribute), true)) {
                List<FieldInfo> serializedFields = new List<FieldInfo> ();
                FieldInfo constructorParamsField = null;
                MethodInfo constructorMethod = null;

                // Unlike the other categories, static fields are included here, so a static field
                // can be serialized or serve as the constructor params field.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.Static)) {
                    if (ReflectionHelper.HasAttribute (field, typeof(SavegameSerializedAttribute), true))
                        serializedFields.Add (field);
                    else if (ReflectionHelper.HasAttribute (field, typeof(SavegameConstructorParamsAttribute), true)) {
                        if (constructorParamsField != null) {
                            UnityEngine.Debug.LogError ("Constructor params field attribute used twice on " + type + " field " + field.Name);
                        }
                        constructorParamsField = field;
                    }
                }

                foreach (MethodInfo method in ReflectionHelper.GetStaticMethodsRecursively (type)) {
                    if (ReflectionHelper.HasAttribute (method, typeof(SavegameEntityConstructorAttribute), true)) {
                        if (constructorMethod != null) {
                            UnityEngine.Debug.Log ("Constructor method attribute used twice on " + type + " method " + method.Name + " using the upper most in the inheritance tree!");
                            // The current choice is replaced only when the new method's declaring
                            // type strictly derives from the current one's. For example, if
                            // Base.Make is found before Derived.Make, Derived.Make replaces it,
                            // while two marked methods on the same class keep the first one found.
                            if (constructorMethod.DeclaringType.IsAssignableFrom (method.DeclaringType) &&
                                !method.DeclaringType.IsAssignableFrom (constructorMethod.DeclaringType)) {
                                constructorMethod = method;
                            }
                        } else {
                            constructorMethod = method;
                        }
                    }
                }

                // Interfaces are exempt from both checks. For any other type, the info is still
                // cached below even when these members are null.
                if (!type.IsInterface && constructorMethod == null)
                    UnityEngine.Debug.LogError ("No constructor method attribute on type " + type);
                if (!type.IsInterface && constructorParamsField == null)
                    UnityEngine.Debug.LogError ("No constructor params field attribute on type " + type);

                var entityInfo = new EntityReflectionInfo () {
                    attribute = ReflectionHelper.GetAttribute (type, typeof(SavegameEntityObjectAttribute), true) as SavegameEntityObjectAttribute,
                    serializedFields = serializedFields.ToArray (),
                    type = type,
                    constructor = constructorMethod,
                    constructorParamsField = constructorParamsField
                };
                entityInfo.ReflectMessages ();
                entityTypes.Add (type, entityInfo);
            } else if (ReflectionHelper.HasAttribute (type, typeof(SavegameEntityComponentAttribute), true)) {
                List<FieldInfo> serializedFields = new List<FieldInfo> ();

                foreach (FieldInfo field in type.GetFields(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance)) {
                    if (ReflectionHelper.HasAttribute (field, typeof(SavegameSerializedAttribute), true))
                        serializedFields.Add (field);
                }

                var entityComponentInfo = new EntityComponentReflectionInfo () {
                    attribute = ReflectionHelper.GetAttribute (type, typeof(SavegameEntityComponentAttribute), true) as SavegameEntityComponentAttribute,
                    serializedFields = serializedFields.ToArray (),
                    type = type
                };
                entityComponentInfo.ReflectMessages ();
                entityComponentTypes.Add (type, entityComponentInfo);
            } else if (ReflectionHelper.HasAttribute (type, typeof(SavegameSpecialSerializedAttribute), true)) {
                List<FieldInfo> serializedFields = new List<FieldInfo> ();

                foreach (FieldInfo field in type.GetFields(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance)) {
                    if (ReflectionHelper.HasAttribute (field, typeof(SavegameSerializedAttribute), true))
                        serializedFields.Add (field);
                }

                var specialSerializedInfo = new SpecialSerializedReflectionInfo () {
                    attribute = ReflectionHelper.GetAttribute (type, typeof(SavegameSpecialSerializedAttribute), true) as SavegameSpecialSerializedAttribute,
                    serializedFields = serializedFields.ToArray (),
                    type = type,
                };
                specialSerializedInfo.ReflectMessages ();
                specialSerializedTypes.Add (type, specialSerializedInfo);
            }
            // Runs separately from the chain above, so it applies whatever category, if any, the
            // type received.
            if (ReflectionHelper.HasAttribute (type, typeof(SavegameGameDataObjectAttribute), true)) {
                gameDataTypes.Add (type, ReflectionHelper.GetAttribute (type, typeof(SavegameGameDataObjectAttribute), true) as SavegameGameDataObjectAttribute);
            }
        }

        // Reflects all annotated types and appends them to the corresponding dictionary
        // Doesn't do it a second time if it's already done
        public static void InitializeReflectionData() {
            // Only the first successful call scans; later calls, including those made by the Get
            // methods, return here.
            if (reflectionDataWasInitialized)
                return;

            UnityEngine.Debug.Log ("Savegame system initializing reflection data...");

            Stopwatch sw = Stopwatch.StartNew ();

            // Creates fresh dictionaries on every scan, so a retry after a failed scan cannot hit
            // duplicate keys left over from the partial run.
            managerTypes = new Dictionary<Type, ManagerReflectionInfo> ();
            entityTypes = new Dictionary<Type, EntityReflectionInfo> ();
            entityComponentTypes = new Dictionary<Type, EntityComponentReflectionInfo> ();
            typeQueues = new Dictionary<Type, int> ();
            gameDataTypes = new Dictionary<Type, SavegameGameDataObjectAttribute> ();
            specialSerializedTypes = new Dictionary<Type, SpecialSerializedReflectionInfo> ();

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies ();
            // Assembly.GetTypes throws ReflectionTypeLoadException if any type in an assembly
            // fails to load, which aborts the whole scan before the flag is set.
            Type[] types = assemblies.SelectMany (t => t.GetTypes ()).ToArray ();
            foreach (Type type in types) {
                InitializeReflectionDataForType (type);
            }
            sw.Stop ();
            UnityEngine.Debug.Log ("Savegame system reflection data initialized! Time " + sw.Elapsed.TotalMilliseconds + " ms");

            reflectionDataWasInitialized = true;
        }
        #endregion
    }
    #endregion
}
