/*
 * Settles the money for a batch of demolitions, then demolishes each item. A building still on the
 * build-mode undo stack is taken off the stack and refunds the full amount paid to build it. Any
 * other item adds its own refundAmount. The net total moves between the city and the demolisher at
 * the batch's average position. Sounds play when the demolisher is the local player, and
 * OnDemolish runs last for each item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Serves as a utility for demolishing buildings or resources in the world.
    /// </summary>
    public static class Demolish
    {
        /// <summary>
        /// Demolishes a list of buildings and paying out refund.
        /// </summary>
        public static void All(List<IDemolishable> demolishables, IActor demolisher)
        {
            float refund = 0;
            foreach (IDemolishable demolishable in demolishables)
            {
                Building building = demolishable as Building;
                // Unity's bool conversion sends null or destroyed buildings, and any item that is
                // not a Building, to the else branch.
                if (building && ManagerBehaviour<BuildModeUndo>.instance.IsInStack(building))
                {
                    ManagerBehaviour<BuildModeUndo>.instance.RemoveFromStack(building);
                    refund += (float) building.paidToBuildAmount;
                }
                else
                {
                    refund += (float) demolishable.refundAmount;
                }
            }

            // Nothing is transferred when the total is zero or within float rounding of zero.
            if (!Mathf.Approximately((float) refund, 0f))
            {
                Vector3 position = Vector3.zero;
                foreach (IDemolishable d in demolishables)
                {
                    position += d.transform.position;
                }

                // Averages the positions: items at (0,0,0) and (2,0,4) give (1,0,2). The list
                // cannot be empty here, because a non-zero total needs at least one item.
                position /= demolishables.Count;

                if (refund > 0)
                {
                    // Initiate refund payout from city to player order
                    ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(State.instance.money, demolisher.money, refund, 
                        ManagerBehaviour<MoneyManager>.instance.buildingRefundCategory, position);
                }
                else
                {
                    // A negative total means the demolisher pays the city. It is negated into a
                    // positive amount and booked as construction, so a total of -50 sends 50.
                    ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(demolisher.money, State.instance.money, -1 * refund, 
                        ManagerBehaviour<MoneyManager>.instance.buildingConstructionCategory, position);
                }
            }

            if (demolisher == Player.localPlayer)
            {
                PlayDemolishSounds(demolishables);
            }

            foreach (IDemolishable demolishable in demolishables)
            {
                // Skips Unity objects that were already destroyed. Plain C# demolishables are not
                // Unity objects and always reach OnDemolish.
                if (demolishable is Object unityObject && !unityObject)
                {
                    continue;
                }
                demolishable.OnDemolish(demolisher);
            }
        }

        private static void PlayDemolishSounds(List<IDemolishable> demolishables)
        {
            // Distinct makes each different sound play once per batch, however many items share
            // it.
            IEnumerable<string> demolishSounds = demolishables.Select(d => d.demolishSound).Distinct();
            foreach (var sound in demolishSounds)
            {
                SoundManager.Instance.PlayOneShot(sound, SoundManager.SoundClipSets.BuildMode);
            }
        }
    }
}
