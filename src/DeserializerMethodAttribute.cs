/*
 * Attribute for methods carrying a target Type and a flag; overrides do not inherit it.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	public class DeserializerMethodAttribute : Attribute
	{
		public Type type;

		public bool forceNoArrayListSerializers;
	}
}
