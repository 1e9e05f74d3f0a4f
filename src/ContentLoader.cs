/*
 * Turns JSON content files into game objects in two phases for each mod. LoadContent parses a
 * file, resolves its entity type and content creation model, then validates and constructs the
 * model and registers the built objects by name only. FinishLoadingMod later runs LoadData and
 * LoadComponents on every stored model and flushes the name-only registrations. StartLoadingMod
 * has to be called before each mod's files, because it empties the model list that carries state
 * between the two phases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata {
    /// <summary>
    /// Load of external content from JSON files.
    /// </summary>
    [RequireComponent(typeof(ModLoader))]
    public class ContentLoader : MonoBehaviour {
        
        public ModLoader modLoader => _modLoader.Get(this);

        /// <summary>
        /// Pairs a constructed model with its file's optional "components" array, so the components
        /// can be loaded in the second phase once every file of the mod has been read.
        /// </summary>
        private struct ContentCreationModel {
            public IContentCreationModel model;

            public JArray components;
        }

        private LazyComponentRef<ModLoader> _modLoader = new LazyComponentRef<ModLoader>();

        private List<ContentCreationModel> contentCreationModels = new List<ContentCreationModel>();
        /// <summary>
        /// Scratch list that Construct fills for one file; it is emptied once its objects are
        /// registered and copied to the debug list.
        /// </summary>
        private List<Object> loadedObjects = new List<Object>();

        /// <summary>
        /// WHY THE FRICK UNITY DON'T MAKE THIS ACCESSIBLE
        /// </summary>
        [SerializeField]
        private List<Object> loadedObjects_Debug = new List<Object>();

        /// <summary>
        /// Signal the content loader to start loading a mod.
        /// </summary>
        public void StartLoadingMod() {
            contentCreationModels.Clear();
        }

        /// <summary>
        /// Loads an external content file.
        /// </summary>
        /// <param name="path">File to load.</param>
        public void LoadContent(string path) {
            try {
                JObject jsonObject = JObject.Parse(File.ReadAllText(path));

                // The "type" value may name either an entity type or a model type, and the branch
                // below covers both.
                string entityTypeName = (string)jsonObject["type"];

                Type entityType = ReflectionHelper.GetTypeFast(entityTypeName);

                if(ReferenceEquals(entityType, null)) {
                    Debug.LogError("Entity type in content creation file " + path + " could not be found! Aborting load!");
                    return;
                }

                Type modelType = null;

                // For an entity type the registry supplies its model type; for a model type the
                // registry supplies the entity type, so both are known before the override step.
                if(!typeof(IContentCreationModel).IsAssignableFrom(entityType)) {
                    modelType = ContentCreationModelRegistry.GetModelTypeFor(entityType);

                    if(ReferenceEquals(modelType, null)) {
                        Debug.LogError("Content creation model type for content creation file " + path + " could not be found! Aborting load!");
                        return;
                    }
                } else {
                    modelType = entityType;
                    entityType = ContentCreationModelRegistry.GetEntityTypeForModel(modelType);
                }

                // The "object" value is deserialized straight into the resolved model type.
                IContentCreationModel ccModel = jsonObject["object"].ToObject(modelType) as IContentCreationModel;

                // An "override" entry names an existing asset of the same entity type, which is
                // deregistered before this file's objects are built.
                if(jsonObject["override"] != null) {
                    string overrideObjectName = jsonObject["override"].ToString();

                    GameData.instance.DeregisterObject(GameData.instance.GetAsset(entityType, overrideObjectName));
                }

                try {
                    ccModel.Validate();

                    ccModel.Construct(loadedObjects);

                    // Hastily pre-register the assets that are loaded so the next one referencing
                    // this asset doesn't balk due to the asset not being registered yet.
                    foreach(Object loadedObject in loadedObjects) {
                        GameData.instance.RegisterObjectNameOnly(loadedObject);
                    }

                    loadedObjects_Debug.AddRange(loadedObjects);

                    loadedObjects.Clear();

                    ContentCreationModel ccModelStruct = new ContentCreationModel() {
                        model = ccModel,
                        components = jsonObject["components"] != null ? (JArray)jsonObject["components"] : null,
                    };

                    contentCreationModels.Add(ccModelStruct);
                } catch(CCModelException e) {
                    Debug.LogError(string.Format("Object model at path '{0}' is invalid.", path));
                    Debug.LogException(e);
                }
            } catch(Exception e) {
                Debug.LogError("Error parsing content file " + path);
                Debug.LogException(e);
                throw;
            }
        }

        /// <summary>
        /// Signal the loader that the mod is done loading content files.
        /// </summary>
        public void FinishLoadingMod() {
            // Data and components are loaded only after every file of the mod has been constructed
            // and pre-registered by name.
            foreach(ContentCreationModel model in contentCreationModels) {
                model.model.LoadData();

                if(model.components != null) {
                    model.model.LoadComponents(model.components);
                }
            }

            GameData.instance.FlushNameOnlyObjects();
        }
    }
}
