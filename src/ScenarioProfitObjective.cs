/*
 * Scenario objective that completes once the local player's total assets reach a target; the total
 * is the headquarters' total assets plus the player's money balance. The total is recomputed into
 * the data's cache when the world becomes ready, at each day end and after a building is placed.
 * Status, progress and completion read the cache, while the score recomputes the total.
 */
using System;
using UnityEngine;
namespace ProjectAutomata {
[CreateAssetMenu(menuName = "Rise of Industry/Scenarios/Objectives/Money")]
public class ScenarioProfitObjective
	: ScenarioObjective<ScenarioProfitObjective.Data>,
		IWorldReadyListener
{
	public Data defaultData;

	public int maxScoreReward;

	public override int CalculateScore()
	{
		double totalAssets = CalculateTotalAssets();
		// Not clamped, so passing the target scores above maxScoreReward; e.g. 150,000 against a
		// target of 100,000 with reward 50 gives 75.
		return (int)Math.Round((totalAssets / data.targetMoney) * maxScoreReward);
	}

	public override bool pollingEnabled => true;

	public override bool PollCompletedOnDayEnd(GameDate today)
	{
		CacheTotalAssets();
		return GetTotalAssets() >= data.targetMoney;
	}

	public override bool CheckCompleted(object action)
	{
		if (action is BuildingPlacedGameAction)
		{
			CacheTotalAssets();
			return GetTotalAssets() >= data.targetMoney;
		}

		//otherwise just poll
		return false;
	}

	public override float GetProgress()
	{
		double totalAssets = GetTotalAssets();
		return Mathf.Clamp01((float)(totalAssets / data.targetMoney));
	}

	public void OnWorldBecameReady(bool isLoadedFromSavegame)
	{
		CacheTotalAssets();
	}

	private void CacheTotalAssets()
	{
		data.cachedTotalAssets = CalculateTotalAssets();
	}

	private double CalculateTotalAssets()
	{
		var hq = Player.localPlayer.hq?.GetComponent<Headquarters>()
			.totalAssets;

		// A player with no headquarters counts as zero here.
		double hqValue = hq ?? 0f;

		return hqValue + ManagerBehaviour<MoneyManager>.instance.GetBalance(Player.localPlayer.Get<IMoneyAgent>());
	}

	private double GetTotalAssets()
	{
		// Returns 0 while there is no data.
		return data?.cachedTotalAssets ?? 0;
	}

	public override string GetStatus()
	{
		return string.Format(base.GetStatus(), GetTotalAssets(), data.targetMoney);
	}

	public override string GetDescription(Data data)
	{
		return string.Format(base.GetDescription(data), data.targetMoney);
	}

	public override IScenarioObjectiveData CreateData()
	{
		return defaultData.Copy();
	}

	[Serializable]
	[SavegameSpecialSerialized]
	public new class Data : EmptyData
	{
		[SavegameSerialized]
		public double targetMoney;

		/// <summary>
		/// Not saved, so OnWorldBecameReady fills it after a load.
		/// </summary>
		[NonSerialized]
		public double cachedTotalAssets;

		public Data()
		{

		}

		public Data(double targetMoney)
		{

			this.targetMoney = targetMoney;
		}

		public Data Copy() => (Data)MemberwiseClone();
	}
}
}
