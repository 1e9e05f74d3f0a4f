/*
 * Keeps terrain visuals flat wherever the connectivity layer has a tile: placing a tile sets it
 * flat and removing it clears that. Deserialize reads nothing from the stream; it rescans every
 * tile index and flattens those in the layer.
 */
using System.IO;

namespace ProjectAutomata
{
    public class WorldFlattenModule : ConnectivityNetworkLayerModule
    {
        public override void Deserialize(BinaryReader reader)
        {
            for (var i = 0; i < World.SizeIndex; i++)
            {
                if (layer.At(i)) World.Visuals.SetFlat(i, true);
            }
        }

        public override void Initialize(bool isLoadedFromSavegame)
        {
        }

        public override void OnPostPlace(int tile, byte connectivity, IActor owner = null)
        {
            World.Visuals.SetFlat(tile, true);
        }

        public override void OnPostRemove(int tile, byte prevConnectivity)
        {
            World.Visuals.SetFlat(tile, false);
        }
    }
}
