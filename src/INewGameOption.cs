/*
 * New-game option with an id, display names for its values, and value lookup by index; T is
 * covariant.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface INewGameOption<out T>
	{
		IEnumerable<string> GetValueNames();

		string id { get; }

		T GetValue(int index);
	}
}
