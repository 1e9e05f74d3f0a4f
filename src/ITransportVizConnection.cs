/*
 * Data for drawing one transport connection: its path tiles with a direction flag, origin and
 * destination logistics users, the product, and whether it is incoming and active.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface ITransportVizConnection
	{
		bool isIncoming { get; }

		bool isActive { get; }

		List<int> path { get; }

		ILogisticsUser origin { get; }

		ILogisticsUser destination { get; }

		bool pathForward { get; }

		ProductDefinition productDefinition { get; }
	}
}
