/*
 * Spreads pollution effects over several frames. Each day end arms a pass. Update then calls
 * ApplyPollutionEffect on at most updateCountPerFrame of the actor's pollution-affected buildings
 * per frame, resuming from a stored index until the list is exhausted. Nothing runs while the
 * actor is dead.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class PollutionEffectsHandler : ActorComponent
    {
        private bool _updating = false;
        private int _updateIndex = 0;
        public int updateCountPerFrame = 30;
        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance)
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
        }

        private void OnDayEnd(GameDate gd)
        {
            // A new pass starts only after the previous one has finished and Update has reset the
            // index, so a day that ends mid-pass does not restart it.
            if (_updateIndex == 0)
                _updating = true;
        }

        private void ApplyPollutionEffects()
        {
            var affected = GetAffectedbyPollution();
            var updateCount = updateCountPerFrame;
            var nextIndex = _updateIndex;
            for (; nextIndex < affected.count; nextIndex++)
            {
                var nextBuilding = affected[nextIndex];
                nextBuilding.ApplyPollutionEffect();

                // Example: 70 buildings at 30 per frame take three frames, covering 0-29, 30-59
                // and 60-69. The manual increment is needed because break skips the loop's own. An
                // updateCountPerFrame of 0 goes to -1 and never hits 0, so the whole list runs in
                // one frame.
                if (--updateCount == 0)
                {
                    nextIndex++;
                    break;
                }
            }

            _updateIndex = nextIndex;
            _updating = _updateIndex < affected.count;
        }
        
        ReadOnlyList<BuildingPollutionEffect> GetAffectedbyPollution()
        {
            return new ReadOnlyList<BuildingPollutionEffect>(this.actor.buildings.affectedByPollution);
        }

        private void Update()
        {
            if ((this.actor as IKillable)?.isDead == true)
                return;

            if (!_updating)
            {
                // Resetting after a finished pass is what lets the next OnDayEnd see index 0 and
                // arm a new pass.
                _updateIndex = 0;
                return;
            }

            ApplyPollutionEffects();
        }
    }
}
