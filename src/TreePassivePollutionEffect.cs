/*
 * When the passive pollution effect fires, removes the tree's resource node and can put a
 * dead-resource node on the same tile. It reports only that single tile as affected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class TreePassivePollutionEffect : PassivePollutionEffect
    {
        #region Variables Declaration

        [GameDataObjectProperty(typeof(ResourceNode))]
        public ResourceNode deadResourcePrefab;

        public bool destroyNonHarvestable;

        private ResourceNode _node;

        #endregion

        private void Awake()
        {
            _node = GetComponent<ResourceNode>();

            if (_node == null)
            {
                Destroy(this);
            }
        }
        public override void ApplyEffect()
        {
            ResourceNode.Remove(_node);

            // canBeHarvested is read after Remove; with destroyNonHarvestable set, a node that
            // can't be harvested is removed with no replacement.
            if (_node.canBeHarvested || !destroyNonHarvestable)
            {
                if (deadResourcePrefab)
                {
                    // The replacement is placed on the tile under this object's position.
                    ResourceNode.Create(deadResourcePrefab, Tile.GetIndex(transform.position));
                }
            }
        }

        protected override List<int> GenerateAffectedTiles()
        {
            var tiles = new List<int>();
            tiles.Add(Tile.GetIndex(transform.position));

            return tiles;
        }



    }


}
