/*
 * Saves and restores the game world through reflection metadata from SaveSystemReflection.
 * CreateSavegame copies the world arrays, the deterministic random state and every scene behaviour
 * that has manager reflection info; each manager serializes its entity list, and each entity
 * serializes its tagged components. LoadSavegame restores into managers already in the scene,
 * ordered by type queue: fields are written, entities are rebuilt through their constructors and
 * registered with GuidMapper, and GUID-resolving lambdas are queued. Only after every object is
 * registered does FinishLoadingObjects run those lambdas and then the after-load callbacks, so
 * cross-references resolve whatever the creation order.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
    /// <summary>
    /// Savegame creation / deserialization algorithms are (currently) handled here as there is not a lot of savegame system code
    /// </summary>
    public class SavegameManager : ManagerBehaviour<SavegameManager>
    {
        /// <summary>
        /// Coroutine-style loader: each yield reports a progress message and a fraction (0, 0.05,
        /// 0.5) to whoever iterates it. Managers are matched to save data by concrete type, and a
        /// manager with no entry is logged and skipped, keeping its current state.
        /// </summary>
        public IEnumerator<WorldLoadState> LoadSavegame(Savegame save)
        {
            yield return new WorldLoadState(LocalizedTextTable.instance.checkingSavegameIntegrity, 0f);

            Stopwatch sw = Stopwatch.StartNew();

            // Unlike the search in CreateSavegame, FindObjectsOfType skips inactive objects, so a
            // manager on an inactive GameObject receives no data here.
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();

            List<MonoBehaviour> serializedManagers = new List<MonoBehaviour>();

            //Collect all objects after instantiation so we can call SavegameAfterDeserialization for each instance
            List<object> affectedManagers = new List<object>();
            List<object> affectedEntities = new List<object>();
            List<object> affectedEntityComponents = new List<object>();

            //Collects the guid remap actions
            List<Action> guidRemapLambdas = new List<Action>();

            foreach (var behaviour in behaviours)
            {
                Type objType = behaviour.GetType();
                ManagerReflectionInfo managerReflectionInfo = SaveSystemReflection.GetManagerReflectionInfo(objType);
                if (managerReflectionInfo == null) continue; //Not a serialized class

                serializedManagers.Add(behaviour);
            }

            yield return new WorldLoadState(LocalizedTextTable.instance.startingUp, 0.05f);

            // OrderBy is stable, so managers with equal queue values keep their discovery order.
            // Order matters because entity constructor parameters given as GUIDs must already be
            // registered in GuidMapper by an earlier load step.
            List<MonoBehaviour> orderedManagers = serializedManagers.OrderBy(m => SaveSystemReflection.GetTypeQueue(m.GetType())).ToList();

            foreach (var man in orderedManagers)
            {
                affectedManagers.Add(man);

                Type type = man.GetType();
                ManagerSaveData msd;
                if (!save.managerSaveData.TryGetValue(type, out msd))
                {
                    Debug.LogError($"Cannot find deserialized manager data for type {type} | {man}! Skipping!");
                    continue;
                }

                // Appends to the shared lists, so the entities and components of all managers
                // accumulate in the same lists, in load order.
                LoadManager(man, msd, guidRemapLambdas, affectedEntityComponents, affectedEntities);
            }

            yield return new WorldLoadState(LocalizedTextTable.instance.loadingInterface, 0.5f);

            // After-load callbacks run for managers first, then all entities, then all entity
            // components, whichever manager owned them.
            FinishLoadingObjects(
                affectedManagers
                .Concat(affectedEntities)
                .Concat(affectedEntityComponents),
                guidRemapLambdas
            );

            // Merges saved block reasons into the live grid with OR while dropping the Save bit: a
            // saved value holding Save plus one other reason adds only that other reason, and
            // reasons already set in the world stay set. The live array must be at least as long
            // as the saved one.
            for (int i = 0; i < save.worldData.blocked.Length; i++)
                World.Block.blocked[i] |= (BlockReason) (save.worldData.blocked[i] & ~(uint) (BlockReason.Save));

            sw.Stop();
            Debug.Log("Savegame loaded in " + sw.Elapsed.TotalMilliseconds + " ms");

            // save.FinishLoading runs one frame after this iterator ends, through a coroutine
            // started on this manager, not inside the loading iteration itself.
            StartCoroutine(FinishLoadingOnNextFrame(save));
        }

        private IEnumerator FinishLoadingOnNextFrame(Savegame save)
        {
            yield return null;
            save.FinishLoading();
        }

        /// <summary>
        /// Second phase of loading. Every GUID remap runs before any after-load callback, so
        /// callbacks see resolved references. A failing lambda or callback is logged, and the
        /// remaining ones still run.
        /// </summary>
        public static void FinishLoadingObjects(IEnumerable<object> affectedObjects, IEnumerable<Action> guidRemapLambdas)
        {
            //Invoke remap guids first
            foreach (Action action in guidRemapLambdas)
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogError($"GUID remap lambda expection! {action}");
                    Debug.LogException(e);
                }
            }

            foreach (object obj in affectedObjects)
            {
                try
                {
                    ReflectionInfo reflectionInfo = SaveSystemReflection.GetReflectionInfo(obj.GetType());
                    if (reflectionInfo == null)
                    {
                        Debug.LogError($"Reflection info for type {obj.GetType()} not found but it was in initialization queue?!? WTF?!");
                        continue;
                    }

                    reflectionInfo.InvokeAfterSavegameLoad(obj);
                }
                catch (Exception e)
                {
                    Debug.LogError("After savegame load invocation exception on " + obj);
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Restores one existing manager: plain fields first, then its entities, then
        /// OnDeserializedEntities with every entity that was constructed, then
        /// OnSavegameDeserialize. Its own GUID-remap lambda is queued after those of its entities.
        /// An exception is logged and ends only this manager; lambdas and objects added before the
        /// failure stay in the shared lists.
        /// </summary>
        public static void LoadManager(MonoBehaviour manager, ManagerSaveData msd, List<Action> guidRemapLambdas, List<object> affectedEntityComponents, List<object> affectedEntities)
        {
            try
            {
                Type type = manager.GetType();
                ManagerReflectionInfo reflectionInfo = SaveSystemReflection.GetManagerReflectionInfo(type);

                msd.WriteFields(manager);

                //Deserialize entities
                var entityListField = reflectionInfo.entityListField;
                // A manager without an entity list field skips entity restoration entirely, even
                // if the save holds entities for it.
                if (entityListField != null)
                {
                    List<object> loaded = new List<object>();

                    // A null entity array, which SaveManager stores when the list was null, leads
                    // to an empty array being passed to OnDeserializedEntities.
                    if (msd.entities != null)
                    {
                        foreach (var entity in msd.entities)
                        {
                            Action[] entityGuidRemapActions;
                            object[] entityComponents;
                            object entityRaw = DeserializeEntitiy(entity, out entityGuidRemapActions, out entityComponents);
                            // A failed entity is dropped: it is not passed to the manager and
                            // queues no lambdas, and the loop moves on to the next one.
                            if (Utils.IsNull(entityRaw))
                            {
                                Debug.LogError("Entity deserialization failed! Skipping!");
                                continue;
                            }

                            loaded.Add(entityRaw);

                            //Add post id lookup actions to the guidRemapLambdas
                            EntitySaveData entCapture = entity;
                            guidRemapLambdas.Add(() => entCapture.WriteFieldsGuidRemap(entityRaw));
                            if (entityGuidRemapActions != null)
                                guidRemapLambdas.AddRange(entityGuidRemapActions);

                            //Add entity components to the affected component list
                            if (entityComponents != null)
                                affectedEntityComponents.AddRange(entityComponents);
                        }
                    }

                    reflectionInfo.InvokeOnDeserializedEntities(manager, loaded.ToArray());
                    affectedEntities.AddRange(loaded);
                }
                
                reflectionInfo.InvokeOnSavegameDeserialize(manager);

                // Queued last, after the entity lambdas, and only run later from
                // FinishLoadingObjects, once all objects of the load are registered.
                guidRemapLambdas.Add(() => msd.WriteFieldsGuidRemap(manager));
            }
            catch (Exception e)
            {
                Debug.LogError("Exception catched while loading manager " + manager);
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Builds the save data of one manager. Its OnSavegameSerialize runs before its entity list
        /// and fields are read, so it can update them first. Entities that are null or fail to
        /// serialize are left out instead of being stored as null. Returns null on a null manager
        /// or on any exception, which is logged. A caller that already holds the reflection info
        /// can pass it to skip the lookup.
        /// </summary>
        public static ManagerSaveData SaveManager(MonoBehaviour behaviour, ManagerReflectionInfo managerReflectionInfo = null)
        {
            if (managerReflectionInfo == null) managerReflectionInfo = SaveSystemReflection.GetManagerReflectionInfo(behaviour.GetType());

            if (Utils.IsNull(behaviour))
            {
                Debug.LogError("Saving null manager is not a valid action!");
                return null;
            }

            try
            {
                //Invoke OnSavegameSerialize
                managerReflectionInfo.InvokeOnSavegameSerialize(behaviour);

                //Cache the list of entities so we don't retrieve it multiple times
                MonoBehaviour[] entities = null;
                if (managerReflectionInfo.entityListField != null)
                {
                    // The list is read through IList, so any list type works; its elements must be
                    // MonoBehaviours, or the cast throws and the whole manager returns null.
                    var list = (System.Collections.IList) managerReflectionInfo.entityListField.GetValue(behaviour);
                    if (list != null)
                        entities = list.Cast<MonoBehaviour>().ToArray();
                }

                //Create the savedata
                var saveData = new ManagerSaveData()
                {
                    entities = entities?.Where(e => !Utils.IsNull(e)).Select(e => SerializeEntity(e)).Where(e => e != null).ToArray(), //Serialize entities and remove invalid objects afterwards
                    objectType = behaviour.GetType()
                };
                // Fields are read after the entities are serialized, so changes made by entity
                // callbacks are captured.
                saveData.ReadFields(behaviour, managerReflectionInfo.serializedFields);

                return saveData;
            }
            catch (Exception e)
            {
                Debug.LogError("Exception catched while saving manager " + behaviour);
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Takes a snapshot of the live game. Every active GameObject gets OnBeforeSavegameSave
        /// before anything is read. After that come the world grids, random state, game mode,
        /// metadata, each scene manager and the world parameters. A manager whose serialization
        /// fails is still stored, with null data.
        /// </summary>
        public Savegame CreateSavegame()
        {
            Stopwatch sw = Stopwatch.StartNew();

            // Includes inactive objects and assets; objects outside a scene are skipped below.
            MonoBehaviour[] behaviours = Resources.FindObjectsOfTypeAll<MonoBehaviour>();

            //Call attention to the gameobjects
            var gameObjects = Object.FindObjectsOfType<GameObject>();
            // FindObjectsOfType skips inactive GameObjects, so only active ones get the message;
            // objects without a receiver are not an error.
            foreach (var gameObject in gameObjects)
                gameObject.SendMessage("OnBeforeSavegameSave", SendMessageOptions.DontRequireReceiver);

            Savegame save = new Savegame();
            save.cameraData = SavegameCameraData.FromCurrentCamera();

            // Copies the private state of System.Random so deterministic randomness resumes
            // from the exact same point.
            var seedArray = GetRandomState(World.instance.deterministicRandom);

            // Width and height both come from World.Size, so the world is stored as a square.
            // Biomes and block reasons are stored as their underlying byte and uint values.
            save.worldData = new SavegameWorldData()
            {
                randomState = seedArray.CopyArray(),
                sizeX = World.Size,
                sizeY = World.Size,
                height = World.instance.height.GetHeightData(),
                water = World.Water.GetWaterData(),
                resourceNodes = World.ResourceNodes.GetResourceNodesData(),
                worldName = World.instance.worldName,
                biomes = Array.ConvertAll(World.instance.biomes.biomes, (biome) => (byte) biome),
                blocked = Array.ConvertAll(World.Block.blocked, (blocked) => (uint) blocked)
            };
            // Without an achievement manager instance, achievements are saved as disabled.
            save.gameModeData = new SavegameGameModeData()
            {
                achievementsEnabled = AchievementManager.instance?.achievementsEnabled ?? false,
            };
            save.metadata = new SavegameMetadata()
            {
                createdSavegameBuild = World.instance.creationSavegameBuild,
            };

            foreach (var behaviour in behaviours)
            {
                Type objType = behaviour.GetType();
                ManagerReflectionInfo managerReflectionInfo = SaveSystemReflection.GetManagerReflectionInfo(objType);
                if (managerReflectionInfo == null) continue; //Not a serialized class
                if (!behaviour.gameObject.scene.IsValid()) continue; //Asset or prefab, not a scene object

                ManagerSaveData saveData = SaveManager(behaviour, managerReflectionInfo);

                // Keyed by concrete type, the same key LoadSavegame looks up, so two scene
                // behaviours of one type would share a key.
                save.managerSaveData.Add(behaviour.GetType(), saveData);
            }

            save.worldParameters = ManagerBehaviour<GameParametersManager>.instance.world;

            sw.Stop();
            Debug.Log("Savegame created in " + sw.Elapsed.TotalMilliseconds + " ms");

            return save;
        }

        // A seeded System.Random keeps its state in an inner implementation object: a seed array
        // and two indices, saved as the array followed by the indices.
        public static int[] GetRandomState(System.Random random)
        {
            // Reads private runtime fields by name; if any of them is absent, GetField returns
            // null and the call throws. For a seed array of n entries the result has n + 2
            // entries, with _inext and _inextp last.
            object impl = typeof(System.Random).GetField("_impl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(random);
            object prng = impl.GetType().GetField("_prng", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(impl);
            Func<string, object> get = name => prng.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(prng);
            return ((int[]) get("_seedArray")).Concat(new[] { (int) get("_inext"), (int) get("_inextp") }).ToArray();
        }

        /// <summary>
        /// Inverse of GetRandomState: for a state of length n, entries 0 to n-3 become the seed
        /// array, entry n-2 becomes _inext and entry n-1 becomes _inextp. The state needs at least
        /// two entries.
        /// </summary>
        public static void SetRandomState(System.Random random, int[] state)
        {
            object impl = typeof(System.Random).GetField("_impl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(random);
            FieldInfo prngField = impl.GetType().GetField("_prng", BindingFlags.NonPublic | BindingFlags.Instance);
            object prng = prngField.GetValue(impl);
            Action<string, object> set = (name, value) => prng.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(prng, value);
            set("_seedArray", state.Take(state.Length - 2).ToArray());
            set("_inext", state[state.Length - 2]);
            set("_inextp", state[state.Length - 1]);
            // If _prng is a value type, GetValue returned a boxed copy, and writing that box back
            // is what makes the changes reach the Random instance.
            prngField.SetValue(impl, prng);
        }

        /// <summary>
        /// Builds the save data of one entity: GUID, concrete type, constructor parameters,
        /// serialized fields and one record per component whose type has entity-component
        /// reflection info. An entity without a constructor-params field stores an empty array. On
        /// any exception it logs and returns null, which SaveManager filters out.
        /// </summary>
        static EntitySaveData SerializeEntity(MonoBehaviour entity)
        {
            try
            {
                EntityReflectionInfo reflectionInfo = SaveSystemReflection.GetEntityReflectionInfo(entity.GetType());

                Guid guid = GuidMapper.instance.GetGUIDForObject(entity);

                //Invoke OnSavegameSerialize
                reflectionInfo.InvokeOnSavegameSerialize(entity);

                //Collect and serialize all the attached components - has to happen after OnSavegameSerialize invokation to allow the entity to destroy any temporary component it added
                var components = entity.GetComponents<MonoBehaviour>().Where(c => !Utils.IsNull(c) && SaveSystemReflection.GetEntityComponentReflectionInfo(c.GetType()) != null).Select(c =>
                {
                    // The Select is deferred: this body, including each component's
                    // OnSavegameSerialize, runs only at components.ToArray() below.
                    var componentReflectionInfo = SaveSystemReflection.GetEntityComponentReflectionInfo(c.GetType());

                     //Invoke OnSavegameSerialize
                     componentReflectionInfo.InvokeOnSavegameSerialize(c);

                    var serializedComponent = new EntityComponentSaveData()
                    {
                        objectType = c.GetType(),
                        guid = GuidMapper.instance.GetGUIDForObject(c),
                    };

                    serializedComponent.ReadFields(c, componentReflectionInfo.serializedFields);

                    return serializedComponent;
                });

                //Create the savedata
                var saveData = new EntitySaveData()
                {
                    components = components.ToArray(),
                    guid = guid,
                    objectType = entity.GetType(),
                    constructorParams = reflectionInfo.constructorParamsField == null ? new object[] { } : (object[]) reflectionInfo.constructorParamsField.GetValue(entity),
                };
                // The entity's fields are read last, after both its own OnSavegameSerialize and
                // those of its components.
                saveData.ReadFields(entity, reflectionInfo.serializedFields);

                return saveData;
            }
            catch (Exception e)
            {
                Debug.LogError("Exception catched while saving entity " + entity);
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds one entity: resolves its constructor parameters, constructs it, writes its
        /// fields, registers its GUID, fills its components, then calls its OnSavegameDeserialize.
        /// On any failure it logs and returns null, and the out arrays stay empty, so the caller
        /// queues nothing for it. The GUID-remap lambdas for the entity and its components are
        /// returned instead of run, because objects they refer to may not exist yet.
        /// </summary>
        static object DeserializeEntitiy(EntitySaveData saveData, out Action[] entityGuidRemapActions, out object[] entityComponents)
        {
            //Set defaults
            entityGuidRemapActions = new Action[] { };
            entityComponents = new object[] { };

            try
            {
                List<Action> guidRemapLambdas = new List<Action>();

                List<object> instantiatedComponents = new List<object>();

                var reflectionInfo = SaveSystemReflection.GetEntityReflectionInfo(saveData.objectType);

                object[] constructorParams = saveData.constructorParams;

                //Duplicate the constructor param array, but not the content (so we don't modify our savedata)
                //This is required for savegames since the same savedata is used for spawning multiple objects !
                object[] constructorParamsDeepCopy = new object[constructorParams.Length];
                Array.Copy(constructorParams, constructorParamsDeepCopy, constructorParams.Length);
                constructorParams = constructorParamsDeepCopy;

                //Resolve constructor GUIDs to instances
                for (int i = 0; i < constructorParams.Length; i++)
                {
                    object cparam = constructorParams[i];
                    // A GUID parameter must resolve to an object already registered in GuidMapper;
                    // if it doesn't, the whole entity is abandoned.
                    if (cparam is Guid) //It's a GUID!
                    {
                        Guid objGuid = (Guid)cparam;
                        if (!GuidMapper.instance.TryGetObjectByGUID(objGuid, out constructorParams[i]))
                        {
                            Debug.LogError("Could not resolve guid " + objGuid + " for construction of type " + saveData.objectType + " guid " + saveData.guid + " param id " + i);
                            return null;
                        }
                    }
                    else if (cparam is SavegamePrefabIdentifier)
                    {
                        // Prefab identifiers are swapped for the prefab itself, and other values
                        // pass through unchanged.
                        SavegamePrefabIdentifier prefabId = (SavegamePrefabIdentifier)cparam;
                        constructorParams[i] = prefabId.GetPrefab();
                    }
                }

                MonoBehaviour entity;
                try
                {
                    // Invoked with no target instance; the call must produce the new
                    // MonoBehaviour.
                    entity = (MonoBehaviour)reflectionInfo.constructor.Invoke(null, constructorParams);
                }
                catch (Exception e)
                {
                    Debug.LogError("Exception catched while constructing entity of type " + saveData.objectType + " guid " + saveData.guid + " - constructor params: " + string.Join(",", constructorParams.Select((object t) => t + string.Empty).ToArray()));
                    Debug.LogException(e);
                    return null;
                }

                if (entity == null)
                {
                    Debug.LogError("Instantiated entity is null?!?");
                    return null;
                }

                //Write serialized fields
                saveData.WriteFields(entity);

                // Registered right after its fields are written and before its components, so
                // entities loaded later can name it as a constructor GUID.
                GuidMapper.instance.RegisterObjectByGUID(saveData.guid, entity);

                //Collect guid remap lambda
                EntitySaveData sd = saveData;
                guidRemapLambdas.Add(() => sd.WriteFieldsGuidRemap(entity));

                //Grab the entity's components and inject our data in them
                //This has to be done in proper order (e.g. Behaviour components have to be deserialized in the same order they're serialized and we can easily run into the case where 2 components are of the same type on a single entity)
                //Do a first pass to grab the component's themselves
                if (saveData.components != null)
                {
                    // Saved records are matched to live components by exact type and position.
                    // With two SaveTest records [A, B] and live components [c1, c2], the reversed
                    // array pushes c2 and then c1, so A pops c1 and B pops c2. Subclass instances
                    // fail the exact-type check, and live components beyond the saved count are
                    // left untouched.
                    foreach (var componentTypeGroup in saveData.components.GroupBy(c => c.objectType))
                    {
                        //Grab components and put them into a stack, so they are popped in
                        Stack<object> componentsOfType = new Stack<object>(entity.GetComponents(componentTypeGroup.Key).Where(c => c != null && c.GetType() == componentTypeGroup.Key).Reverse().ToArray());
                        foreach (var componentData in componentTypeGroup)
                        {
                            object component = componentsOfType.Count > 0 ? componentsOfType.Pop() : null;
                            if (component == null)
                            {
                                Debug.LogWarning($"Component {componentData.objectType} on entity {entity} serialized but not existing on instance! Creating the component... this is dangerous (but maybe okay)");
                                // A record with no matching live component gets a newly added
                                // component of that type.
                                component = entity.gameObject.AddComponent(componentData.objectType);
                            }
                            var componentReflectionInfo = SaveSystemReflection.GetEntityComponentReflectionInfo(componentData.objectType);

                            //Write down serialized data
                            componentData.WriteFields(component);

                            // The component's OnSavegameDeserialize follows right after its fields
                            // and GUID are set, before any GUID-remap lambda has run.
                            GuidMapper.instance.RegisterObjectByGUID(componentData.guid, component);

                            //Execute savegame deserialize
                            componentReflectionInfo.InvokeOnSavegameDeserialize(component);

                            //Collect post id lookups
                            guidRemapLambdas.Add(() => componentData.WriteFieldsGuidRemap(component));
                            instantiatedComponents.Add(component);
                        }
                    }
                }

                // The entity's own OnSavegameDeserialize comes after all of its components are
                // filled.
                reflectionInfo.InvokeOnSavegameDeserialize(entity);

                entityGuidRemapActions = guidRemapLambdas.ToArray();
                entityComponents = instantiatedComponents.ToArray();

                return entity;
            }
            catch (Exception e)
            {
                Debug.LogError("Exception catched while loading entity of type " + saveData.objectType + " guid " + saveData.guid);
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// GuidMapper is initialized in this manager's Awake; saving and loading both use it for
        /// object identities.
        /// </summary>
        public void Awake()
        {
            GuidMapper.instance.Initialize();
        }
    }
}
