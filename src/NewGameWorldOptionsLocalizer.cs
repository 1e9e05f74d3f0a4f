using UnityEngine;
using TMPro;

namespace ProjectAutomata
{
	/// <summary>
	/// Specialization of <see cref="NewGameOptionsLocalizer{TOption}"/> for dealing with <see cref="WorldOption"/>s.
	/// </summary>
	public class NewGameWorldOptionsLocalizer : NewGameOptionsLocalizer<WorldOption>
	{
		public override bool CanLocalize(object obj)
		{
			// Only exactly WorldOptionsUI is accepted.
			return obj.GetType() == typeof(WorldOptionsUI);
		}
	}
}
