/*
 * Contract for achievements and numeric stats keyed by string id, with an initialization state and
 * an event raised when requested data arrives.
 */
using System;

namespace ProjectAutomata
{
	public interface IAchievementService
	{
		bool initialized { get; }
		bool Initialize();
		void RequestData();
		event Action onDataReceived;
		bool GetAchievement(string id);
		void SetAchievement(string id);
		void SetStat(string id, float value);
		void SetStat(string id, int value);
		float GetStat(string name, bool integer = false);
	}
}
