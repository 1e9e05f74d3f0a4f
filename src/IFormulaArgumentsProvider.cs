/*
 * Writes named double values into a caller-supplied dictionary, forming the argument set for a
 * formula.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IFormulaArgumentsProvider
	{
		void GetFormulaArguments(IDictionary<string, double> arguments);
	}
}
