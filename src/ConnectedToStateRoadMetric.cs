/*
 * Accepts a placement only if one of its road connection tiles already carries road owned by the
 * state. It then scores 1; otherwise it is discarded with score 0, and so is every placement when
 * there is no state instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/AI/Placement Metrics/Connected To State Road")]
    public class ConnectedToStateRoadMetric : AiBuildingPlacementEvaluationMetric
    {
        /// <summary>
        /// Reused on every call and cleared first, so concurrent calls on the same instance would
        /// share it.
        /// </summary>
        List<int> _connections = new List<int>(); // Temp
        public override void Evaluate(Placement placement, IActor owner, Building prefab, PlacementContext context, List<int> affectedTiles, out PlacementEvaluation evaluation)
        {
            evaluation = default;

            var state = State.instance;
            if (ReferenceEquals(state, null))
            {
                evaluation.discard = true;
                return;
            }

            var roadNetwork = ConnectivityNetworks.Road;
            _connections.Clear();
            prefab.topology.GetConnectionTiles(_connections, placement.tile, placement.rotation, roadNetwork.networkName);
            var networkLayer = roadNetwork.realityLayer;
            for (int i = 0, count = _connections.Count; i < count; i++)
            {
                var connection = _connections[i];
                // Connection tiles with no road yet are skipped, not failed.
                if (!networkLayer.At(connection)) continue;

                // The owner is compared by reference, so only the state instance itself qualifies.
                if (ReferenceEquals(networkLayer.GetOwner(connection), state))
                {
                    evaluation.score = 1f;
                    return;
                }
            }

            evaluation.discard = true;
        }
    }
}
