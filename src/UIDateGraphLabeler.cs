/*
 * Graph labeler asset that reads each value as a day count and shows it as a date.
 */
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu(menuName = "Rise of Industry/Graph/DateLabeler")]
	public class UIDateGraphLabeler : UIGraphLabeler {
		public override string FormatValue(float value) {
			GameDate start = new GameDate(1, 1, 1);
			// Fractional days are truncated, so 31.9 adds 31 days to year 1, month 1, day 1.
			GameDate date = start.AddDays((int)value);
			return date.ToUiString();
		}
	}
}
