using System.Collections.Generic;
using UnityEngine;
using System;

namespace ProjectAutomata
{
    /// <summary>
    /// Collection of Buildings for an Actor.
    /// </summary>
    [SavegameSpecialSerialized]
    public interface IActorBuildingCollection : IEnumerable<Building>
    {
        /// <summary>
        /// Gets the amount of actor's buildings.
        /// </summary>
        int count { get; }

        /// <summary>
        /// Gets a list of recipe buildings.
        /// </summary>
        List<RecipeUser> recipeUsers { get; }
        /// <summary>
        /// Returned as a mutable List, so changes made by callers affect the collection's own list.
        /// </summary>
        List<BuildingPollutionEffect> affectedByPollution { get; }

        /// <summary>
        /// Adds a building to the list.
        /// </summary>
        /// <param name="building">Building to be added to the list.</param>
        void Add(Building building);

        /// <summary>
        /// Removes a building to the list.
        /// </summary>
        /// <param name="building">Building to be removed from the list.</param>
        void Remove(Building building);

        /// <summary>
        /// Filters a list of buildings with the same class as the passed Prefab.
        /// </summary>
        /// <param name="prefab">Building Prefab class used as Filter. All instanced Buildingswith same class belongs to the same class.</param>
        /// <returns>Filtered List of Buildings with the same Prefab as the passed parameter.</returns>
        List<Building> Filter(Building prefab);

        /// <summary>
        /// Filters a list of buildings with the same building tag as the passed Building tag.
        /// </summary>
        /// <param name="tag">Building Tag used as Filter.</param>
        /// <returns>Filtered List of Buildings with the same Building tag as the passed parameter.</returns>
        List<Building> Filter(BuildingTag tag);

        /// <summary>
        /// Gets the amount of buildings with the same Building Prefab.
        /// </summary>
        /// <param name="prefab">Building Prefab to search for.</param>
        /// <returns>Amount of all buildings in the list with the same class as the passed parameter.</returns>
        int Count(Building prefab);

        /// <summary>
        /// Gets the amount of buildings with the same Building tag.
        /// </summary>
        /// <param name="tag">Building tag to search for.</param>
        /// <returns>Amount of all buildings in the list with the same building tag as the passed parameter.</returns>
        int Count(BuildingTag tag);

        /// <summary>
        /// Checks if there is a Building with the same class and in the same tile as the passed parameter.
        /// </summary>
        /// <param name="prefab">Building prefab to be used as a filter.</param>
        /// <returns>Returns true if a Building with the same class as the passed parameter is found.</returns>
        bool Contains(Building prefab, RegionZone zone = null);

        /// <summary>
        /// Called when a savegame has been loaded successfully.
        /// Serialized elements do not manage their dependencies during serialization.
        /// This method reestablishes dependencies from serialized custom data.
        /// </summary>
        void InitializeAfterSavegameLoad();

        /// <summary>
        /// Event triggered when a building has been added.
        /// </summary>
        event Action<Building> onBuildingAdded;

        /// <summary>
        /// Event triggered when a building has been removed.
        /// </summary>
        event Action<Building> onBuildingRemoved;
    }
}
