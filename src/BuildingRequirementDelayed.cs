/*
 * Wraps a subclass check so that a failure is reported only once more than daysDelay game days
 * have passed since the check last passed or the building was created. For example, with daysDelay
 * 2 and the last pass on day 10, day 12 still counts as met and day 13 does not.
 */
using UnityEngine.Assertions;

namespace ProjectAutomata
{
	public abstract class BuildingRequirementDelayed : BuildingRequirement, IBuildingCreatedCallbackReceiver
	{
		public int daysDelay;

		private TimeManager _timeManager;
		private GameDate _lastCheckDate = GameDate.MIN_DATE;

		public sealed override bool IsRequirementMet()
		{
			if (IsRequirementMetDelayed())
			{
				_lastCheckDate = TimeManager.instance.today;
				return true;
			}

			// still counts as met until daysDelay days have passed since it was last met
			return (_timeManager.today - _lastCheckDate).CountDays() <= daysDelay;
		}

		public void OnCreated(Building building)
		{
			_timeManager = TimeManager.instance;
			_lastCheckDate = _timeManager.today;
		}

		protected abstract bool IsRequirementMetDelayed();
	}
}
