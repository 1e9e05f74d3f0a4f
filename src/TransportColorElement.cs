using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /**
	 * gets the path object and slot definition from a transport slot
	 * Takes care of populating a list of game objects that need there layer setting
	 */
    public class TransportColorElement
    {
        public enum ColorMode
        {
            Color,
            Grayscale
        }


        /// <summary>
        /// Mirrors the path list by reference, so NeedsUpdate can tell when the caller hands over a
        /// different list instance.
        /// </summary>
        private List<int> _path;
        private List<GameObject> _pathObjects = new List<GameObject>();
        private GameObject _building;

        private int[] _layers;

        public TransportColorElement(List<int> path, GameObject building, int colorLayer, int grayscaleLayer)
        {
            // Indexed by ColorMode: slot 0 is the color layer, slot 1 the grayscale layer, so the
            // enum order must match.
            _layers = new int[] {colorLayer, grayscaleLayer};
            Reset(path, building);
        }

        public bool NeedsUpdate(List<int> path)
        {
            // A different list instance, or a visualization count that no longer matches the tile
            // count, forces a rebuild.
            bool needsUpdate = !ReferenceEquals(_path, path) || (_path != null && _pathObjects.Count != _path.Count);
            if (!needsUpdate && _pathObjects.Count > 0)
            {
                // Only one random object is sampled per check, so a stale object may take several
                // checks to be found.
                var vizObject = Utils.RandomItem(_pathObjects, false);
                // see if a random item in our list has the correct layer,
                // if not we need to reset. This happens if someone builds over a road
                // In this case _path will stay the same, but the path object for that same path have changed
                needsUpdate |= vizObject == null || vizObject.layer != _layers[(int) ColorMode.Color];
            }
            return needsUpdate;
        }

        public void Reset(List<int> path, GameObject building)
        {
            // Puts the old objects back on the grayscale layer before the lists are swapped, so
            // tiles that leave the path don't stay colored.
            SetMode(ColorMode.Grayscale);

            _path = path;
            _building = building;

            _pathObjects.Clear();

            // path object can be null if it has been removed (not recycled yet)
            if (_path != null)
            {
                for (int i = 0; i < _path.Count; i++)
                {
                    // One entry per tile, possibly null, which keeps _pathObjects.Count equal to
                    // _path.Count for the check in NeedsUpdate.
                    _pathObjects.Add(ConnectivityNetworks.Road.realityLayer.viz.GetVisualization(_path[i]));
                }
            }

            SetMode(ColorMode.Color);
        }

        public void SetMode(ColorMode mode)
        {
            for (int i = 0; i < _pathObjects.Count; i++)
            {
                if (_pathObjects[i] != null)
                {
                    Utils.SetLayer(_pathObjects[i], _layers[(int) mode]);
                }
            }

            if (_building != null)
            {
                Utils.SetLayer(_building, _layers[(int) mode]);
            }
        }

        /// <summary>
        /// Drops references without changing any layers; call SetMode first if the objects should
        /// be restored.
        /// </summary>
        public void Clear()
        {
            _pathObjects.Clear();
            _building = null;
        }
    }
}
