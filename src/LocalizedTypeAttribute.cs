using System;

namespace ProjectAutomata
{
	/// <summary>
	/// Marks a type as being localizable.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class LocalizedTypeAttribute : Attribute
	{
	}
}
