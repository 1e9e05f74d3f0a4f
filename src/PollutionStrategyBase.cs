/*
 * Defines what a pollution storage scheme must provide to PollutionManager: per-tile reads, a
 * texture and a Color32 buffer of the data, registration and removal of polluters and cleaners in
 * grid coordinates, a daily update, traffic input and resource cleanup. The manager calls
 * OnWorldBecameReady once the world is ready and before it forwards any other call, and it calls
 * Cleanup when it is destroyed. The base class adds only an optional debug view that puts a shader
 * material on the world's meshes.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    /// <summary>
    /// This class represents a way of storing and updating
    /// the pollution in the map level.
    /// </summary>
    public abstract class PollutionStrategyBase : MonoBehaviour
    {
        #region Variables Declaration

        /// <summary>
        /// When set, OnWorldBecameReady replaces the material of every world mesh with the
        /// pollution debug shader.
        /// </summary>
        public bool drawPollution;

        /// <summary>
        /// Created only when drawPollution is set and destroyed in OnDestroy.
        /// </summary>
        protected Material _shaderMaterial;


        #endregion

        #region Properties

        public abstract NativeArray<Color32> nativeData { get; }

        #endregion
        #region Operations

        #region Getters
        public abstract float GetPollution(int x, int y);

        public abstract float GetPassiveCleaning(int x, int y);   
        public abstract float GetCleaning(int x, int y);

        public abstract Texture GetTexture();
        #endregion

        #region Updates
        public abstract void RegisterPolluter(List<Vector2Int> coords, float rate);

        public abstract void RegisterCleaner(List<Vector2Int> coords, int radius, float amount, PollutionManager.Terrain terrain);

        /// <summary>
        /// Cleans a Tile without affecting its neighbours
        /// </summary>
        /// <param name="coord">Coordinate of the tile</param>
        /// <param name="amount">clean amount</param>
        public abstract void RegisterCleanerSingleTile(Vector2Int coord, float amount);

        public abstract void UpdatePollution(GameDate gd);
        #endregion
        #region Remove

        /// <summary>
        /// Removal takes only coordinates, with no rate.
        /// </summary>
        public abstract void RemovePolluter(List<Vector2Int> list);

        public abstract void RemoveCleaner(List<Vector2Int> affectedTiles, int radius, float amount, PollutionManager.Terrain terrain);

        public abstract void RemoveOneTileCleaner(Vector2Int tile, float amount);
        #endregion
        public abstract void Cleanup();
        #endregion

        #region Virtual
        public abstract void SetTrafficData(NativeArray<float> trafficData);
        public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (drawPollution)
            {
                _shaderMaterial = new Material(Shader.Find("Hidden/PollutionDebug"));
                // GetTexture is called here, so an override should build its texture before it
                // calls this base method.
                _shaderMaterial.SetTexture("_MainTex", GetTexture());
                _shaderMaterial.SetFloat("_WorldSize", World.Size);
                foreach (var renderer in World.instance.GetComponentsInChildren<MeshRenderer>())
                {
                    // Replaces sharedMaterial, so all world meshes share the one debug material,
                    // and their previous materials are not put back.
                    renderer.sharedMaterial = _shaderMaterial;
                }
            }
            
        }

        public virtual void OnWorldTileUpdated(int tile, WorldUpdateMask mask)
        {
        }

        /// <summary>
        /// Destroys only the debug material; the strategy's data is released through Cleanup.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (_shaderMaterial)
            {
                Destroy(_shaderMaterial);
            }
        }    

        #endregion
    }
}
