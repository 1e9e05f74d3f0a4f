/*
 * Keeps an actor's buildings indexed several ways at once: a flat list, lists per prefab, lists
 * per tag, and lists of the buildings' RecipeUser and BuildingPollutionEffect components. Add and
 * Remove each update all of these indexes together, so they stay consistent as long as callers go
 * through those two methods. Each added building gets this collection subscribed to its onDemolish
 * event, so a demolition removes it without the caller doing so. For savegames, the buildings are
 * written out as GUIDs; after loading, Actor.AfterSavegameLoad calls InitializeAfterSavegameLoad,
 * which feeds them back through Add to rebuild every index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class ActorBuildingCollection : IActorBuildingCollection, IEnumerable<Building>, IEnumerable
    {
        #region IActorBuildingCollection Implementation

        /// <inheritdoc/>
        public int count => _buildings.Count;

        /// <summary>
        /// A list of all recipe users as provided in <see cref="Building.GetComponent{T}"/>.
        /// </summary>
        public List<RecipeUser> recipeUsers => _recipeUsers;

        /// <summary>
        /// A list of all buildings affected by pollution effect modules, <see cref="BuildingPollutionEffect"/>.
        /// </summary>
        public List<BuildingPollutionEffect> affectedByPollution => _affectedByPollution;

        /// <summary>
        /// Raised after every index already includes the new building, so handlers can query it by
        /// prefab or tag right away.
        /// </summary>
        public event Action<Building> onBuildingAdded;

        /// <summary>
        /// Raised after the building has left every index, just before its onDemolish subscription
        /// is dropped.
        /// </summary>
        public event Action<Building> onBuildingRemoved;

        #endregion

        #region Public Methods

        /// <inheritdoc/>
        public virtual void Add(Building building)
        {
            // The Unity null check rejects destroyed buildings as well as null references.
            if (!building)
                throw new ArgumentNullException(nameof(building));

            _buildings.Add(building);
            GetCollectionForPrefab(building.prefab).Add(building);

            // The tag visitors receive only a tag, so the building to file is handed over through
            // this field, set right before the visits and read by AddForTag.
            _tempBuilding = building;
            foreach (var tag in building.tags)
                tag.Visit(_addForTagDelegate);

            AddBuildingComponents(building);

            onBuildingAdded?.Invoke(building);
            // With this subscription a demolished building calls Remove on this collection by
            // itself; Remove unsubscribes again.
            building.onDemolish += _onBuildingDemolishedDelegate;
        }

        /// <summary>
        /// Demolisher and owner are ignored, so any demolition removes the building from this
        /// collection.
        /// </summary>
        private void OnBuildingDemolished(Building building, IActor demolisher, IActor owner)
        {
            Remove(building);
        }

        /// <inheritdoc/>
        public virtual void Remove(Building building)
        {
            // The rest runs only if the building was in the flat list, so removing an unknown,
            // already removed or destroyed building does nothing and leaves the prefab and tag
            // lists untouched.
            if (building && _buildings.Remove(building))
            {
                GetCollectionForPrefab(building.prefab).Remove(building);

                // Same hand-off as in Add, this time read by RemoveForTag.
                _tempBuilding = building;
                foreach (var tag in building.tags)
                    tag.Visit(_removeForTagDelegate);

                RemoveBuildingComponents(building);

                onBuildingRemoved?.Invoke(building);
                building.onDemolish -= _onBuildingDemolishedDelegate;
            }
        }

        /// <inheritdoc/>
        public virtual List<Building> Filter(Building prefab)
        {
            if (!prefab)
                throw new ArgumentNullException(nameof(prefab));

            return GetCollectionForPrefab(prefab);
        }

        /// <inheritdoc/>
        public virtual List<Building> Filter(BuildingTag tag)
        {
            if (!tag)
                throw new ArgumentNullException(nameof(tag));

            return GetCollectionForTag(tag);
        }

        /// <inheritdoc/>
        public virtual int Count(Building prefab)
        {
            if (!prefab)
                throw new ArgumentNullException(nameof(prefab));

            return GetCollectionForPrefab(prefab).Count;
        }

        /// <inheritdoc/>
        public virtual int Count(BuildingTag tag)
        {
            if (!tag)
                throw new ArgumentNullException(nameof(tag));

            return GetCollectionForTag(tag).Count;
        }

        /// <inheritdoc/>
        public bool Contains(Building prefab, RegionZone zone = null)
        {
            // Filter throws for a null prefab, so Contains does too.
            var collection = Filter(prefab);

            if (collection.Count > 0)
            {
                // Without a zone, one building of the prefab anywhere is enough; with a zone, the
                // result is true as soon as any of them lies in it, e.g. three buildings of the
                // prefab with only the third in the zone still give true.
                if (zone == null)
                    return true;

                foreach (var building in collection)
                {
                    if (zone.Contains(building))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the enumerator for the list of buildings.
        /// </summary>
        public List<Building>.Enumerator GetEnumerator()
        {
            // Returning the List struct enumerator lets foreach over this class avoid boxing; the
            // interface versions below enumerate the same list.
            return _buildings.GetEnumerator();
        }

        #endregion

        #region Event Handlers

        private void AddForTag(BuildingTag tag)
        {
            GetCollectionForTag(tag).Add(_tempBuilding);
        }

        private void RemoveForTag(BuildingTag tag)
        {
            GetCollectionForTag(tag).Remove(_tempBuilding);
        }

        #endregion

        #region Private Methods

        private List<Building> GetCollectionForPrefab(Building prefab)
        {
            return _buildingsByPrefab.GetSafe(prefab);
        }

        private List<Building> GetCollectionForTag(BuildingTag tag)
        {
            return _buildingsByTag.GetSafe(tag);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Derived classes can override this pair to keep further component lists; Add and Remove
        /// call them after the prefab and tag indexes are updated.
        /// </summary>
        protected virtual void AddBuildingComponents(Building building)
        {
            UpdateBuildingComponents(building, recipeUsers);
            UpdateBuildingComponents(building, affectedByPollution);
        }

        protected virtual void RemoveBuildingComponents(Building building)
        {
            UpdateBuildingComponents(building, recipeUsers, isRemoving: true);
            UpdateBuildingComponents(building, affectedByPollution, isRemoving: true);
        }

        protected virtual void UpdateBuildingComponents<T>(Building building, ICollection<T> collection, bool isRemoving = false) where T : MonoBehaviour
        {
            T comp = building.GetComponent<T>();
            // Unity's overloaded null check is used, so a missing component is skipped even when
            // the editor returns a placeholder object for it.
            if (!comp)
                return;

            if (isRemoving)
                collection.Remove(comp);
            else
                collection.Add(comp);
        }

        #endregion

        #region Savegame related

        /// <summary>
        /// Holds building GUIDs only from serializing or loading until InitializeAfterSavegameLoad,
        /// which sets it back to null.
        /// </summary>
        [SavegameSerialized]
        protected List<Guid> _savegameBuildings;

        /// <inheritdoc/>
        public virtual void InitializeAfterSavegameLoad()
        {
            // Each GUID goes through Add, so a loaded building gets all indexes, component lists,
            // the onBuildingAdded event and the demolish subscription, just like a newly placed
            // one.
            foreach (Guid buildingGuid in _savegameBuildings)
            {
                try
                {
                    Building building;
                    // A GUID with no matching object is skipped, and an exception from one
                    // building is logged without stopping the others.
                    if (GuidMapper.instance.TryGetObjectByGUID(buildingGuid, out building))
                        Add(building);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            _savegameBuildings = null;  
        }

        #endregion

        #region Interface implementations

        IEnumerator<Building> IEnumerable<Building>.GetEnumerator()
        {
            return _buildings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Savegame Callbacks

        public virtual void OnSavegameSerialize()
        {
            // Buildings are stored as GUIDs in their current list order, in a list sized up front
            // to the building count.
            _savegameBuildings = new List<Guid>(_buildings.Count);
            foreach (var building in _buildings)
            {
                Guid buildingGuid = GuidMapper.instance.GetGUIDForObject(building);
                _savegameBuildings.Add(buildingGuid);
            }
        }

        #endregion

        #region Member fields

        protected readonly List<Building> _buildings = new List<Building>();
        private readonly Dictionary<Building, List<Building>> _buildingsByPrefab = new Dictionary<Building, List<Building>>();
        private readonly Dictionary<BuildingTag, List<Building>> _buildingsByTag = new Dictionary<BuildingTag, List<Building>>();
        private List<RecipeUser> _recipeUsers = new List<RecipeUser>();
        private List<BuildingPollutionEffect> _affectedByPollution = new List<BuildingPollutionEffect>();

        #endregion

        #region Temporary fields

        private Building _tempBuilding;
        /// <summary>
        /// These delegates are created once in the constructor and reused, so Add and Remove don't
        /// create a new delegate for each building and tag.
        /// </summary>
        private readonly Action<Building, IActor, IActor> _onBuildingDemolishedDelegate;
        private readonly Action<BuildingTag> _addForTagDelegate;
        private readonly Action<BuildingTag> _removeForTagDelegate;

        #endregion

        #region Construction

        public ActorBuildingCollection()
        {
            this._onBuildingDemolishedDelegate = OnBuildingDemolished;
            this._addForTagDelegate = AddForTag;
            this._removeForTagDelegate = RemoveForTag;
        }

        #endregion
    }
}
