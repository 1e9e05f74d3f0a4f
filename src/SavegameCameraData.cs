using System;
using System.Linq;
using Object = System.Object;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Class representing camera information saved in the savegame
    /// </summary>
    [Serializable]
    public class SavegameCameraData
    {
        /// <summary>
        /// The position.
        /// </summary>
        public Vector3 position;
        /// <summary>
        /// The rotation.
        /// </summary>
        public Quaternion rotation;
        /// <summary>
        /// The zoom.
        /// </summary>
        public float zoom;
        /// <summary>
        /// The camera mode.
        /// </summary>
        public CameraModeType mode;

        /// <summary>
        /// Creates SavegameCameraData from the current camera.
        /// </summary>
        /// <returns>SavegameCameraData created from the current camera.</returns>
        public static SavegameCameraData FromCurrentCamera()
        {
            // This reads from the CameraManager singleton, so the manager must exist when the save
            // is made.
            return ManagerBehaviour<CameraManager>.instance.GetSavegameData();
        }
        
        /// <summary>
        /// Applies SavegameCameraData to the current camera.
        /// </summary>
        public void ApplyToCurrentCamera()
        {
            // This needs the CameraManager singleton to exist when the save is applied.
            ManagerBehaviour<CameraManager>.instance.ApplySavegameData(this);
        }
    }
}
