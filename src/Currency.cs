/*
 * Turns a money amount into a dollar string using fixed en-US formatting, either shortened with k
 * or M suffixes or as a whole number with thousands separators. Every overload and the instance
 * ToString methods end in the float overload, which first swaps AUTO for the player's
 * GameOptions.currencyFormat setting.
 */
using System.Globalization;
using UnityEngine;

namespace ProjectAutomata {
	// Abstraction on top of Globalization.NumberFormatInfo
	public struct Currency {
		/// <summary>
		/// A fixed culture keeps the dollar sign, decimal point and grouping commas the same
		/// whatever the machine's locale is.
		/// </summary>
		private static readonly CultureInfo _formatCulture = new CultureInfo("en-US");

		public readonly float amount;

		public Currency(float amount) {
			this.amount = amount;
		}

		public string ToString(CurrencyFormat format) => ToString(this, format);

		public override string ToString() => ToString(this, CurrencyFormat.AUTO);

		public static string ToString(Currency currency, CurrencyFormat format = CurrencyFormat.AUTO) => ToString(currency.amount, format);
		public static string ToString(double amount, CurrencyFormat format = CurrencyFormat.AUTO) => ToString((float) amount, format);

		public static string ToString(float amount, CurrencyFormat format = CurrencyFormat.AUTO) {
			if (format == CurrencyFormat.AUTO) {
				format = GameOptions.currencyFormat;
			}

			switch (format) {
				case CurrencyFormat.SHORT:
					float number;
					string formatStr;
					float absAmount = Mathf.Abs(amount);
					float sign = Mathf.Sign(amount);
					float numM = absAmount / 1000000f;
					// Approximately lets a quotient that rounding leaves just below 1 still take
					// the larger suffix. For example, 2,500,000 gives numM 2.5 and "$2.5M", and
					// -1500 gives numK 1.5 with sign -1 and "- $1.5k".
					if (numM > 1 || Mathf.Approximately(numM, 1)) {
						formatStr = "{0:$0.##;- $0.##}M";
						number = sign * numM;
					} else {
						float numK = absAmount / 1000f;
						if (numK > 1 || Mathf.Approximately(numK, 1)) {
							formatStr = "{0:$0.##;- $0.##}k";
							number = sign * numK;
						} else {
							formatStr = "{0:$0;- $0}";
							// Below 1000 the long cast truncates toward zero, so 999.7 becomes
							// "$999".
							number = (long) amount;
						}
					}

					return string.Format(_formatCulture, formatStr, number);
				case CurrencyFormat.LONG:
					// Cents are dropped, so 1234567.8 becomes "$1,234,567".
					return ((long) amount).ToString("$#,##0;- $#,##0", _formatCulture);
			}

			// Any format other than SHORT or LONG, left after the AUTO substitution, gives an
			// empty string.
			return string.Empty;
		}
	}
}
