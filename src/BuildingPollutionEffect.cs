/*
 * Base for building pollution effects. When the building is created, it records the grid
 * coordinates of the tiles its topology covers, and subclasses read them in ApplyPollutionEffect.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class BuildingPollutionEffect : BuildingBehaviour, IBuildingCreatedCallbackReceiver
    {
        protected List<Int2> _affectedCoords = new List<Int2>();
        public void OnCreated(Building building)
        {
            InitializeAffectedCoords(_affectedCoords);
        }

        /// <summary>
        /// Subclasses override this to pick a different set of tiles, as the coastal harvester
        /// effect does.
        /// </summary>
        protected virtual void InitializeAffectedCoords(List<Int2> affectedCoords)
        {
            var affectedTiles = ListPool<int>.Get();
            building.topology.GetAffectedTiles(affectedTiles);
            foreach (var tileIndex in affectedTiles)
            {
                affectedCoords.Add(Tile.GetCoordinates(tileIndex));
            }

            ListPool<int>.Return(affectedTiles);
        }

        public abstract void ApplyPollutionEffect();
    }
}
