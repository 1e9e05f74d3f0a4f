/*
 * Carries a placed building and the indices of the tiles it affects, set either through the
 * constructor or through the properties.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingPlacedGameAction
    {
        public BuildingPlacedGameAction()
        {
        }
        
        public BuildingPlacedGameAction(Building building, List<int> affectedTiles)
        {
            this.building = building;
            this.affectedTiles = affectedTiles;
        }
        
        public Building building { get; set; }
        public List<int> affectedTiles { get; set; }
        
        /// <summary>
        /// Measures from the tile under the region's regional building to the given tile.
        /// GetDistanceBetweenTiles rounds the result up, so a distance of 2.1 becomes 3.
        /// </summary>
        private int GetDistanceToRegionCenter(Settlement settlement, int tile)
        {
            var regionalBuilding = settlement.region.regionalBuilding;
            var regionTile = Tile.GetIndex(regionalBuilding.transform.position);

            return GetDistanceBetweenTiles(regionTile, tile);
        }

        private int GetDistanceBetweenTiles(int tile, int otherTile)
        {
            return Mathf.CeilToInt(Tile.Distance(tile, otherTile));
        }
    }
}
