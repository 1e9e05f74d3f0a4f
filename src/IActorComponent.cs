namespace ProjectAutomata
{
    /// <summary>
    /// Interface for actor components.
    /// </summary>
    /// <remarks>
    /// Actor components have access to the owning Actor and can listen to certain events.
    /// </remarks>
    public interface IActorComponent
    {
        /// <summary>
        /// The actor the component is associated with.
        /// </summary>
        IActor actor { get; }

        /// <summary>
        /// Called when the component is being made part of an @ref ProjectAutomata.IActor.
        /// </summary>
        /// <param name="actor">The actor</param>
        void OnActorAwake(IActor actor);

        /// <summary>
        /// Called after the world is ready to play.
        /// </summary>
        /// <param name="isLoadedFromSavegame">Whether the game has been loaded from a savegame file.</param>
        void OnWorldBecameReady(bool isLoadedFromSavegame);
    }
}
