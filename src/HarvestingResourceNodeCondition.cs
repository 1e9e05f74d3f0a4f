/*
 * Matches resource mining by the local player only. With onlyDepleted set, it also requires the
 * mined node to have no amount left.
 */
using ProjectAutomata.Events;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Harvest Resource")]
    public class HarvestingResourceNodeCondition : HelpCondition<MineResourceEvent>
    {
        public bool onlyDepleted;

        protected override bool Handle(MineResourceEvent e, IDictionary<string, object> arguments)
        {
            // A resource amount of zero or below counts as depleted.
            if(e.owner != Player.localPlayer || (this.onlyDepleted && e.resourceNode.resourceAmount > 0))
            {
                return false;
            }

            return true;
        }
    }
}
