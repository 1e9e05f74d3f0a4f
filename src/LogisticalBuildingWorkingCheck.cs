/*
 * Sets the building's IsWorking flag to whether its product storage holds anything, on a random
 * interval rather than every frame; BuildingRequirementRecipeUserInput reads IsWorking among other
 * flags.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Checks if the logistical building is actually working by polling the
    /// IProductStorage isEmpty property.
    /// </summary>
    public class LogisticalBuildingWorkingCheck : BuildingBehaviour, ICustomUpdateble
    {
        public RandomAwait updateInterval = new RandomAwait { intervalMin = 3f, intervalMax = 5f };
        
        private IProductStorage _storage;

        private void Awake()
        {
            _storage = GetComponent<IProductStorage>();
        }

        private void OnEnable()
        {
            // Registration is what drives CustomUpdate; without it the flag is never set.
            CustomUpdateManager.instance.Register(this);
        }

        public void CustomUpdate()
        {
            if (updateInterval.Tick(Time.unscaledDeltaTime))
            {
                building.SetStateFlag(BuildingStateFlags.IsWorking, !_storage.isEmpty);
            }
        }
    }
}
