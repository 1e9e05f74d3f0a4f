/*
 * Lets the player place a new resource node. PrepareMode stores the prefab, UpdateInput records
 * the hovered tile, Validate checks it against the block map, and Finish pays the prefab's cost,
 * creates the node and announces the action. While no prefab is prepared, Update skips the
 * inherited per-frame flow, so none of these run against a missing prefab.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Places a new resource node of the prepared kind on the clicked tile, for its cost.
    /// </summary>
    public class BuildResourceNodeBuildMode : BuildMode
    {
        private static BuildResourceNodeBuildMode _instance;

        public static BuildResourceNodeBuildMode instance
        {
            get
            {
                // Unity's null test also treats a destroyed instance as null, so the scene lookup
                // runs again after one is destroyed.
                if (_instance == null)
                    _instance = FindObjectOfType<BuildResourceNodeBuildMode>();
                return _instance;
            }
        }

        public ResourceNode resourceNodePrefab { get; private set; }

        /// <summary>
        /// Stays -1 until the first UpdateInput; Validate checks it with Tile.IsValid before any
        /// use.
        /// </summary>
        private int _tile = -1;

        public void PrepareMode(ResourceNode prefab)
        {
            resourceNodePrefab = prefab;
        }

        protected override string billDescription
        {
            // A prefab named Farm gives "Built Farm".
            get { return string.Format("Built {0}", resourceNodePrefab.name); }
        }

        protected override void UpdateInput()
        {
            _tile = MousePos.tileIndex;
        }

        public override void Update()
        {
            if (resourceNodePrefab)
                base.Update();
        }

        protected override bool Validate(out string str)
        {
            str = null;
            if (!Tile.IsValid(_tile))
                return false;

            // A node whose generation allows water tests the Land and CantBuildResourceOnWater
            // flags together; any other node tests CantBuildResourceOnLand alone.
            BlockReason reason = resourceNodePrefab.generation.canSpawnOnWater ? BlockReason.Land | BlockReason.CantBuildResourceOnWater : BlockReason.CantBuildResourceOnLand;
            if (World.Block.IsBlocked(_tile, reason))
            {
                // A blocked tile fails with str set to string.Empty, while an invalid tile fails
                // with str left null.
                str = string.Empty;
                return false;
            }

            return true;
        }

        protected override double GetBuildCost()
        {
            return resourceNodePrefab.cost;
        }

        /// <summary>
        /// This mode draws no preview, whatever valid is.
        /// </summary>
        protected override void UpdatePreview(bool valid)
        {
        }

        protected override void Finish()
        {
            // Payment comes before Create. The event is sent only when Create returns a node that
            // passes Unity's bool test.
            Pay(GetBuildCost());
            ResourceNode node = ResourceNode.Create(resourceNodePrefab, _tile);
            if (node)
                ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new GameActionPerformedEvent(new ResourceBuiltGameAction(node), Player.localPlayer));
        }
    }
}
