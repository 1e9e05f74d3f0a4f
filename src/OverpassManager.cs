using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Validates straight overpass spans between two tiles that share a row or a column.
    /// </summary>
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

        public bool CanBuildOverpass(int start, int end, out WormholeType whType)
        {
            bool canBuild = CanBuildOverpass(start, end);
            // A buildable span is reported as COMBINED, a rejected one as DISCONNECTED.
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
            int a;
            int b;
            Tile.GetCoordinates(start, out a, out b);
            int c;
            int d;
            Tile.GetCoordinates(end, out c, out d);
            // Diagonal spans are rejected; exactly one coordinate may differ.
            if (a != c && b != d)
                return false;
            if (_block.IsBlocked(start, BlockReason.CantBuild) || _block.IsBlocked(end, BlockReason.CantBuild))
                return false;
            // Lengths count both ends, e.g. from x=2 to x=4 gives 3. One axis is always 1, so only
            // the other decides.
            int wormholeLength = Mathf.Abs(a - c) + 1;
            int wormholeLength2 = Mathf.Abs(b - d) + 1;
            if (wormholeLength < minOverpassLength && wormholeLength2 < minOverpassLength)
                return false;
            if (_height.GetMaxHeight(a, b) != _height.GetMaxHeight(c, d))
                return false;
            ConnectivityNetworkLayer road = ConnectivityNetworks.Road.realityLayer;
            byte dir = Tile.GetDirectionNonAdjacent(start, end);
            int dir2 = 1 << dir;
            int dir3 = 1 << Tile.InvertDirection(dir);
            int num = Tile.Move(start, dir);
            // Walks only the tiles strictly between the ends; a road that runs along the span axis
            // under it blocks the build, while crossing roads are allowed.
            while (num != end)
            {
                if (road.At(num))
                {
                    byte connectivity = road.GetConnectivity(num);
                    if ((connectivity & dir2) != 0 || (connectivity & dir3) != 0) return false;
                }

                num = Tile.Move(num, dir);
            }

            if (!allowViaducts)
            {
                // Without viaducts, every non-water tile under the span must match the start's
                // height; water tiles are skipped.
                byte maxHeight = _height.GetMaxHeight(start);
                num = Tile.Move(start, dir);
                while (num != end)
                {
                    bool isWater = _water.IsWater(num) || _water.IsPartiallyWater(num);
                    if (!isWater && _height.GetMaxHeight(num) != maxHeight) return false;
                    num = Tile.Move(num, dir);
                }
            }

            return true;
        }
    }
}
