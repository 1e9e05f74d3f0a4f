/*
 * Limits the harvester's pollution check to tiles tagged with waterTag. These are found from the
 * building's grid position and facing, not from its whole footprint.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class CoastalHarvesterPollutionEffect : HarvesterPollutionEffect
    {
        public string waterTag;

        protected override void InitializeAffectedCoords(List<Int2> affectedCoords)
        {
            // Position and facing are read from the transform at the moment OnCreated calls this
            // method.
            var position = Tile.GetIndex(transform.position);
            var rotation = (Direction)Tile.GetDirection(transform.rotation);
            var affectedTiles = ListPool<int>.Get();
            building.topology.GetAffectedTilesWithTag(position, rotation, waterTag, affectedTiles);
            foreach (var tileIndex in affectedTiles)
            {
                affectedCoords.Add(Tile.GetCoordinates(tileIndex));
            }

            ListPool<int>.Return(affectedTiles);
        }
    }
}
