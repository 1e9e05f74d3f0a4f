using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Interface for camera movement in the game.
    /// </summary>
    public interface ICameraMovement
    {
        /// <summary>
        /// Focus the camera in the given tile.
        /// </summary>
        /// <param name="tile">Target tile of the focus action.</param>
        /// <param name="movementType">
        /// Focus movement type, whether the camera should move immediately or smoothly.
        /// </param>
        /// <param name="speed">
        /// Speed of the focus action.
        /// </param>
        void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1.0f);

        /// <summary>
        /// Focus the camera in the given position.
        /// </summary>
        /// <param name="position">Camera target position.</param>
        /// <param name="movementType">
        /// Focus movement type, whether the camera should move immediately or smoothly
        /// </param>
        /// <param name="speed">
        /// Speed of the focus action.
        /// </param>
        void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1.0f);

        /// <summary>
        /// Focus the camera in the given building.
        /// </summary>
        /// <param name="building">Target building.</param>
        /// <param name="movementType">
        /// Focus movement type, whether the camera should move immediately or smoothly
        /// </param>
        /// <param name="speed">
        /// Speed of the focus action.
        /// </param>
        void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1.0f);

        /// <summary>
        /// Sets the target to be followed by the camera.
        /// </summary>
        /// <param name="target">Target game object.</param>
        void Follow(GameObject target);

        /// <summary>
        /// Gets the game object being followed by the camera.
        /// </summary>
        GameObject followingObject { get; }

        /// <summary>
        /// Shakes the camera.
        /// </summary>
        /// <param name="intensity">Intensity of the camera shake.</param>
        void Shake(Vector2 intensity);
    }
}
