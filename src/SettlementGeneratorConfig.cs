/*
 * Editor asset that exposes a read-only view of the initial population ranges set in the inspector
 * for settlement generation.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "New Settlement Generator Config", menuName = "Rise of Industry/Settlements/Settlement Generator Config")]
	public class SettlementGeneratorConfig : ScriptableObject
	{
		[SerializeField]
		private SettlementPopulationRange[] _initialPopulation;

		public SettlementPopulationRange[] initialPopulation
		{
			get
			{
				return this._initialPopulation;
			}
		}
	}
}
