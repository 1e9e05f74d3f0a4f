using BehaviorDesigner.Runtime;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Kills the residential building when any affected tile is above the threshold, and brings it
    /// back once every tile is at or below it.
    /// </summary>
    public class ResidentialBuildingPollutionEffect : ThresholdBuildingPollutionEffect
    {
        #region Variables Declaration

        private LazyComponentRef<ResidentialBuilding> _residentialBuilding;

        #endregion

        #region Operations

        public override void ApplyPollutionEffect()
        {
            ResidentialBuilding rb = _residentialBuilding.Get(this);

            if (rb == null)
            {
                return; // fail fast
            }

            // The building is killed if any tile is above the threshold. A dead building is
            // resurrected only once every tile is clean enough.
            bool anyAbove = false;
            foreach (var coord in _affectedCoords)
            {
                float currPollution = PollutionManager.instance.GetPollution(coord.x, coord.y);
                if (currPollution > pollutionThreshold)
                {
                    anyAbove = true;
                    break;
                }
            }

            if (!rb.isDead && anyAbove)
            {
                rb.Kill();
            }
            else if (rb.isDead && !anyAbove)
            {
                rb.Resurrect();
            }
        }
        #endregion
    }
}
