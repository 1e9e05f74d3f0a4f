using System;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Interface for an Actor, an actor bundles all known aspects of a player into one class.
    /// </summary>
    /// <example>
    /// A human player has an IActor instance associated.
    /// </example>
    [SavegameEntityObject]
    public interface IActor : IDemolishAuthorization
    {
        /// <summary>
        /// The identifier of the actor.
        /// </summary>
        /// <remarks>
        /// Note: The identifier id 0 is reserved for the human player.
        /// </remarks>
        int id { get; }

        /// <summary>
        /// The name of the actor.
        /// </summary>
        /// <remarks>
        /// There is no guarantee that names are unique however.
        /// </remarks>
        string actorName { get; set; }

        /// <summary>
        /// The actor's color.
        /// </summary>
        /// <remarks>
        /// Used for visual representation of belonging to this actor. There is no guarantee that color are unique however.
        /// </remarks>
        Color color { get; }

        /// <summary>
        /// Whether the actor has infinite manual destinations or not.
        /// </summary>
        bool infiniteManualDestinations { get; }

        /// <summary>
        /// Pathfinder specifically for AI.
        /// </summary>
        IAiPlayerPathfinder pathfinder { get; }

        /// <summary>
        /// Buildings that belongs to this actor.
        /// </summary>
        IActorBuildingCollection buildings { get; }

        /// <summary>
        /// Money of this actor.
        /// </summary>
        IMoneyAgent money { get; }

        /// <summary>
        /// Research tree of this actor.
        /// </summary>
        ITechTreeAgent techTree { get; }

        /// <summary>
        /// Logistic elements unlocks in research tree.
        /// </summary>
        ITechTreeLogistics techTreeLogistics { get; }

        /// <summary>
        /// Contracts of this actor.
        /// </summary>
        IContractsAgent contracts { get; }

        /// <summary>
        /// Loans of this actor.
        /// </summary>
        ILoansAgent loans { get; }

        /// <summary>
        /// Modifiers of this actor.
        /// </summary>
        IActorModifiers modifiers { get; }

        /// <summary>
        /// World events this actor is facing.
        /// </summary>
        IWorldEventAgent worldEvents { get; }

        /// <summary>
        /// Logistic network of this actor.
        /// </summary>
        ILogisticNetworkAgent logisticNetwork { get; }

        /// <summary>
        /// Returns the component matching the given type.
        /// </summary>
        IActorComponent Get(System.Type actorComponentType);

        /// <summary>
        /// Returns the component matching the given type.
        /// </summary>
        T Get<T>();

        /// <summary>
        /// Tests if the actor has the component matching the given type.
        /// </summary>
        bool Has(System.Type actorComponentType);

        /// <summary>
        /// Tests if the actor has the component matching the given type.
        /// </summary>
        bool Has<T>();

        /// <summary>
        /// Kills the actor and removes all associated buildings and territory from the world.
        /// </summary>
        void Kill();
    }
}
