/*
 * A need that plants one tree on a random free residential block tile after a deterministic roll
 * against the settlement type's plant-tree chance. The tiles are shuffled with the deterministic
 * generator. The first tile that is not blocked for building and has no resource node gets the
 * tree; if none qualifies, nothing is planted.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "Trees", menuName = "Rise of Industry/Settlements/Needs/Trees")]
    public class SettlementTreesNeed : SettlementNeed
    {
        [FormerlySerializedAs("_tree")]
        [SerializeField, GameDataObjectProperty(typeof(ResourceNode))]
        public ResourceNode tree;

        public override void TryFulfill(Settlement settlement)
        {
            // With a chance of 0.3, rolls up to 0.3 go on and higher rolls return. This roll comes
            // on top of the need's own chance roll in the fulfiller.
            if (World.instance.deterministicRandom.NextDouble() > settlement.type.plantTreeChance)
            {
                return;
            }

            var tiles = settlement.urbanPlanner.GetResidentialBlockTiles();
            if (tiles.Count == 0)
            {
                // The pooled list is returned on every exit path.
                ListPool<int>.Return(tiles);
                return;
            }
            
            tiles.Shuffle(deterministic: true);

            foreach (var tile in tiles)
            {
                if (World.instance.block.IsBlocked(tile, BlockReason.CantBuild))
                    continue;

                var existingResourceNode = World.instance.resourceNodes.resourceNodes[tile];
                if (existingResourceNode)
                {
                    continue;
                }

                ResourceNode.Create(tree, tile);
                // Only one tree is planted per call.
                break;
            }
            
            ListPool<int>.Return(tiles);
        }
    }
}
