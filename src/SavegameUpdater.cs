using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// A base class for savegame updaters that provides basic method hooks.
    /// </summary>
    [IgnoreSavegameUpdater]
    public class SavegameUpdater : ISavegameUpdater
    {
        /// <summary>
        /// Delegates are stored as object and cast back by TData at invocation, so the TData used
        /// when adding must match the data kind visited.
        /// </summary>
        protected delegate void UpdateObjectDelegate<in TData>(TData data);

        /// <summary>
        /// One delegate per type; adding again for the same type replaces the earlier one.
        /// </summary>
        private Dictionary<Type, object> _updaterMap = new Dictionary<Type, object>();

        public virtual void UpdateSavegame(Savegame savegame)
        {
            UpdateWorldData(savegame.worldData);
            UpdateCameraData(savegame.cameraData);

            // Walk order is manager, then its entities, then their components, so manager updaters
            // always run before entity and component updaters of that manager.
            foreach (ManagerSaveData managerData in savegame.managerSaveData.Values)
            {
                UpdateManagerData(managerData);
            }
        }

        public virtual void OnWorldReady()
        {
            
        }

        protected virtual void UpdateWorldData(SavegameWorldData worldData)
        {
            
        }

        protected virtual void UpdateCameraData(SavegameCameraData cameraData)
        {
            
        }

        protected virtual void UpdateManagerData(ManagerSaveData managerData)
        {
            InvokeUpdater(managerData);

            foreach (EntitySaveData entityData in managerData.entities)
            {
                UpdateEntityData(entityData);
            }
        }

        protected virtual void UpdateEntityData(EntitySaveData entityData)
        {
            InvokeUpdater(entityData);

            foreach (EntityComponentSaveData componentData in entityData.components)
            {
                UpdateComponentData(componentData);
            }
        }

        protected virtual void UpdateComponentData(EntityComponentSaveData componentData)
        {
            InvokeUpdater(componentData);
        }

        /// <summary>
        /// Adds an updater that will be invoked for manager save data of the given type.
        /// </summary>
        protected void AddUpdater(Type manager, UpdateObjectDelegate<ManagerSaveData> updater)
        {
            AddUpdaterInternal(manager, updater);
        }

        /// <summary>
        /// Adds an updater that will be invoked for entity save data of the given type.
        /// </summary>
        protected void AddUpdater(Type entity, UpdateObjectDelegate<EntitySaveData> updater)
        {
            AddUpdaterInternal(entity, updater);
        }

        /// <summary>
        /// Adds an updater that will be invoked for component save data of the given type.
        /// </summary>
        protected void AddUpdater(Type component, UpdateObjectDelegate<EntityComponentSaveData> updater)
        {
            AddUpdaterInternal(component, updater);
        }

        private void AddUpdaterInternal<TData>(Type type, UpdateObjectDelegate<TData> updater)
        {
            _updaterMap[type] = updater;
        }

        private void InvokeUpdater<TData>(TData data) where TData : ObjectSaveData
        {
            // Lookup uses the exact objectType; registering a base type does not cover subclasses.
            if (_updaterMap.TryGetValue(data.objectType, out object updater))
                ((UpdateObjectDelegate<TData>)updater).Invoke(data);
        }
    }
}
