/*
 * Scenario constraint that fails once the current day count passes a maximum time measured in
 * days. Its score is a penalty that grows with elapsed days up to maxScorePenalty. Progress and
 * status come from the days remaining, and status shows them as a localized period.
 */
using System;
using UnityEngine;
namespace ProjectAutomata {
[CreateAssetMenu(menuName = "Rise of Industry/Scenarios/Constraints/Time")]
[SavegameGameDataObject(gameDataType = "scenarioConstraints")]
public class ScenarioTimeConstraint
	: ScenarioConstraint<ScenarioTimeConstraint.Data>
{
	public Data defaultData;

	public int maxScorePenalty;

	public override int CalculateScore()
	{
		var currentDays = TimeManager.instance.today.CountDays();
		// Kept at least 1 so that a zero limit cannot divide by zero; e.g. day 30 of 120 with a
		// penalty of 40 gives 0.25 × 40 = 10.
		var maxDays = Mathf.Max(data.maxTime.CountDays(), 1);
		var fraction = Mathf.Clamp01((float)currentDays / maxDays);

		return Mathf.RoundToInt(fraction * maxScorePenalty);
	}

	public override bool pollingEnabled => true;

	public override bool PollFailed()
	{
		var remainingDays = data.maxTime.CountDays() - TimeManager.instance.today.CountDays();
		// The last allowed day leaves 0 days remaining, which is not yet a failure.
		return remainingDays < 0;
	}

	public override string GetStatus()
	{
		int maxDays = data.maxTime.CountDays();
		int remainingDays = (maxDays - TimeManager.instance.today.CountDays());

		return string.Format(base.GetStatus(),
			(new GamePeriod()).AddDays(remainingDays).ToString(
				GeneralLocalizations.instance,
				", "));
	}

	public override float GetProgress()
	{
		int maxDays = data.maxTime.CountDays();
		int remainingDays = maxDays - TimeManager.instance.today.CountDays();

		// Example: 120 days with 90 remaining gives 1 − 0.75 = 0.25.
		return 1.0f - Mathf.Clamp01((float)remainingDays / maxDays);
	}

	public override string GetDescription(Data data)
	{
		return string.Format(
			base.GetDescription(data),
			data.maxTime.ToString(GeneralLocalizations.instance, ", "));
	}

	public override IScenarioConstraintData CreateData()
	{
		// Each constraint gets its own shallow copy of the defaults.
		return defaultData.Clone();
	}

	[Serializable]
	[SavegameSpecialSerialized]
	public new class Data : IScenarioConstraintData
	{
		[SavegameSerialized]
		public GamePeriod maxTime;

		public Data()
		{

		}

		public Data(GamePeriod maxTime)
		{
			this.maxTime = maxTime;
		}

		public IScenarioConstraintData Clone()
		{
			return (IScenarioConstraintData)MemberwiseClone();
		}
	}
}
}
