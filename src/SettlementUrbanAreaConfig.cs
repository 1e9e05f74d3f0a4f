/*
 * Serializable layout values for a settlement's urban area: its radius, plus the width, height and
 * minimum area bounds of generated blocks.
 */
using UnityEngine.Serialization;
using System;

namespace ProjectAutomata
{
	[Serializable]
	public class SettlementUrbanAreaConfig
	{
		public int urbanAreaRadius = 25;

		[FormerlySerializedAs("_minBlockWidth")]
		public int minBlockWidth = 2;

		[FormerlySerializedAs("_maxBlockWidth")]
		public int maxBlockWidth = 3;

		[FormerlySerializedAs("_minBlockHeight")]
		public int minBlockHeight = 2;

		[FormerlySerializedAs("_maxBlockHeight")]
		public int maxBlockHeight = 3;

		public int minBlockArea = 6;
	}
}
