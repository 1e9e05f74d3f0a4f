/*
 * Fires on HelpManager's per-frame HelpTickEvent once enough game time and unscaled real time have
 * passed. It can also require a run of months with no positive profit.
 */
using ProjectAutomata.Events;
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu( fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Time Pass")]
	public class TimePassCondition : HelpCondition<HelpTickEvent> {
		public float minSecondsAfterStart;
		public float minSecondsAfterLastHelp;
		public bool negativeCashFlow;
		public int cashLookbackMonths;

		public int minDaysFromStart = 1;
		public int minMonthsFromStart = 1;
		public int minYearsFromStart = 1;

		protected override bool Handle( HelpTickEvent e, System.Collections.Generic.IDictionary<string, object> arguments ) {
			// The defaults of 1 build year 1, month 1, day 1; today must not be earlier than the
			// configured date.
			if ( TimeManager.instance.today.CompareTo( new GameDate( minYearsFromStart, minMonthsFromStart, minDaysFromStart ) ) < 0 ) return false;
			if ( Time.unscaledTime < minSecondsAfterStart ) return false;
			// Measured from the last Show in unscaled seconds; LastHelpUnscaledTime is 0 before
			// any help is shown.
			if ( Time.unscaledTime - HelpManager.instance.LastHelpUnscaledTime < minSecondsAfterLastHelp ) return false;
			
			if ( negativeCashFlow ) {
				// Example: in May with cashLookbackMonths 2 it checks April 1 to May 1, then March
				// 1 to April 1, and any month with profit above zero rejects. With 0 months the
				// check passes.
				for ( int i = 0; i < cashLookbackMonths; i++ ) {
					GameDate dateStart = new GameDate( TimeManager.instance.today.Year, TimeManager.instance.today.Month, 1 );
					if ( Player.localPlayer.Get<IMoneyAgent>().GetProfit( dateStart.AddMonths( -( i + 1 ) ), dateStart.AddMonths( -i ) ) > 0 ) return false;
				}
			}

			return true;
		}
	}
}
