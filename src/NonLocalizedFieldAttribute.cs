using System;

namespace ProjectAutomata
{
	/// <summary>
	/// Indicates that a field inside a class that's decorated with 
	/// <see cref="LocalizedTypeAttribute"/> shouldn't be localized even though
	/// the declaring class's type may otherwise support localization.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class NonLocalizedFieldAttribute : Attribute
	{
	}
}
