using UnityEngine;
using TMPro;

namespace ProjectAutomata
{
	/// <summary>
	/// Specialization of <see cref="NewGameOptionsLocalizer{TOption}"/> for dealing with <see cref="DifficultyOption"/>s.
	/// </summary>
	public class NewGameDifficultyOptionsLocalizer : NewGameOptionsLocalizer<DifficultyOption>
	{
		public override bool CanLocalize(object obj)
		{
			// Only this exact type is accepted; option handling comes from the base class.
			return obj.GetType() == typeof(DifficultyOptionsUI);
		}
	}
}
