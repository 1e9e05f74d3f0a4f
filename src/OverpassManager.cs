/*
 * Decides whether an overpass may span in a straight line from one tile to another. Both ends must
 * be flat, dry and buildable, lie on one row or column, stand at equal height and be far enough
 * apart. No road tile under the span may connect along or against the span's direction. Unless
 * viaducts are allowed, every dry tile under the span must also match the start's height.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class OverpassManager : ManagerBehaviour<OverpassManager>
    {
        public int minOverpassLength = 3;
        public bool allowViaducts;
        private WorldBlock _block;
        private WorldHeight _height;
        private WorldWater _water;

        private void Awake()
        {
            _block = World.instance.block;
            _height = World.instance.height;
            _water = World.instance.water;
        }

        /// <summary>
        /// Runs the same check as the two-argument overload; a buildable span reports a COMBINED
        /// wormhole, anything else DISCONNECTED.
        /// </summary>
        public bool CanBuildOverpass(int start, int end, out WormholeType whType)
        {
            bool canBuild = CanBuildOverpass(start, end);
            whType = canBuild ? WormholeType.COMBINED : WormholeType.DISCONNECTED;
            return canBuild;
        }

        public bool CanBuildOverpass(int start, int end)
        {
            if (_block.IsBlocked(start, BlockReason.NonFlat) || _block.IsBlocked(end, BlockReason.NonFlat))
                return false;
            if (_water.IsWater(start) || _water.IsPartiallyWater(start) || _water.IsWater(end) ||
                _water.IsPartiallyWater(end))
                return false;
            int startX;
            int startY;
            Tile.GetCoordinates(start, out startX, out startY);
            int endX;
            int endY;
            Tile.GetCoordinates(end, out endX, out endY);
            // The ends must share a row or a column; a diagonal pair such as (2,3) to (5,6) is
            // rejected here.
            if (startX != endX && startY != endY)
                return false;
            if (_block.IsBlocked(start, BlockReason.CantBuild) || _block.IsBlocked(end, BlockReason.CantBuild))
                return false;
            // Both lengths count the end tiles, so (2,3) to (4,3) gives lengthX 3 and lengthY 1.
            // With minOverpassLength 3 this passes, because only one axis has to reach the
            // minimum.
            int lengthX = Mathf.Abs(startX - endX) + 1;
            int lengthY = Mathf.Abs(startY - endY) + 1;
            if (lengthX < minOverpassLength && lengthY < minOverpassLength)
                return false;
            if (_height.GetMaxHeight(startX, startY) != _height.GetMaxHeight(endX, endY))
                return false;
            // Walks only the interior tiles, from the one after start up to but not including end.
            // A road tile with a connection bit along or against the span direction refuses the
            // span; a road with neither bit is allowed underneath.
            ConnectivityNetworkLayer road = ConnectivityNetworks.Road.realityLayer;
            byte dir = Tile.GetDirectionNonAdjacent(start, end);
            int spanConnectivity = 1 << dir;
            int reverseConnectivity = 1 << Tile.InvertDirection(dir);
            // Repeated moves in dir always reach end, because the row-or-column check above
            // already holds.
            int spanTile = Tile.Move(start, dir);
            while (spanTile != end)
            {
                if (road.At(spanTile))
                {
                    byte connectivity = road.GetConnectivity(spanTile);
                    if ((connectivity & spanConnectivity) != 0 || (connectivity & reverseConnectivity) != 0) return false;
                }

                spanTile = Tile.Move(spanTile, dir);
            }

            // Without viaducts, water and partially water tiles may lie at any height. Every other
            // interior tile must equal the start's max height, which the earlier check already
            // tied to the end's.
            if (!allowViaducts)
            {
                byte maxHeight = _height.GetMaxHeight(start);
                spanTile = Tile.Move(start, dir);
                while (spanTile != end)
                {
                    bool isWater = _water.IsWater(spanTile) || _water.IsPartiallyWater(spanTile);
                    if (!isWater && _height.GetMaxHeight(spanTile) != maxHeight) return false;
                    spanTile = Tile.Move(spanTile, dir);
                }
            }

            return true;
        }
    }
}
