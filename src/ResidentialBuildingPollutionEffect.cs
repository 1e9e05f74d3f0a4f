using BehaviorDesigner.Runtime;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Kills the residential building when any affected tile is above the threshold, and brings it
    /// back once a tile is at or below it.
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

            // Returns at the first tile that triggers a change. A dead building is resurrected as
            // soon as one tile is clean enough, even if other tiles are still polluted.
            foreach (var coord in _affectedCoords)
            {
                float currPollution = PollutionManager.instance.GetPollution(coord.x, coord.y);
                if (!rb.isDead && currPollution > pollutionThreshold)
                {
                    rb.Kill();
                    return;
                }

                if (rb.isDead && currPollution <= pollutionThreshold)
                {
                    rb.Resurrect();
                    return;
                }
            }
        }
        #endregion
    }
}
