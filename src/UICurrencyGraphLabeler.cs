/*
 * Graph labeler asset that formats axis values as currency, leaving the choice of format to the
 * currency formatter.
 */
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu(menuName = "Rise of Industry/Graph/CurrencyLabeler")]
	public class UICurrencyGraphLabeler : UIGraphLabeler {
		public override string FormatValue(float value) {
			return Currency.ToString(value, CurrencyFormat.AUTO);
		}
	}
}
