/*
 * Adds its query parameters to a caller-supplied collection.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IQueryInfoProvider
	{
		void CollectParameters(ICollection<IQueryParameter> parametersOut);
	}
}
