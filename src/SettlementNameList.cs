/*
 * Hands out settlement names in list order, wrapping around at the end; Shuffle reorders the names
 * and restarts from the first, and an empty list yields an empty string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Settlements/Settlement Name List")]
	public class SettlementNameList : ScriptableObject
	{
		public void Shuffle()
		{
			Utils.Shuffle<string>(this.names, true);
			this._nextNameIndex = 0;
		}

		public string Next()
		{
			if (this.names.Count == 0)
			{
				return string.Empty;
			}
			List<string> list = this.names;
			int nextNameIndex = this._nextNameIndex;
			this._nextNameIndex = nextNameIndex + 1;
			// With three names, successive calls return entries 0, 1, 2, 0.
			return list[nextNameIndex % this.names.Count];
		}

		public string displayName;

		public int uiOrder;

		[NonLocalizedField]
		public List<string> names;

		private int _nextNameIndex;
	}
}
