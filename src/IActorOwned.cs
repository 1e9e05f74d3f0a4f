using System;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Interface for simulated entities which change their owner.
    /// </summary>
    public interface IActorOwned
    {
        /// <summary>
        /// Event called when owner changed
        /// </summary>
        event Action<IActorOwned, IActor, IActor> onOwnerChanged;

        /// <summary>
        /// Returns the actor which owns (controls) this building.
        /// </summary>
        IActor GetOwner();

        /// <summary>
        /// Make the given actor own this building.
        /// </summary>
        /// <param name="newOwner">the new owner</param>
        void ChangeOwner(IActor newOwner);
    }
}
