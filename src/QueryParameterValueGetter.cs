/*
 * Produces a parameter's string value from a UnityEngine.Object context.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public delegate string QueryParameterValueGetter(Object context);
}
