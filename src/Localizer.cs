using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace ProjectAutomata
{
	/// <summary>
	/// Base class for <see cref="ILocalizer"/> that defines a few helper methods.
	/// </summary>
	public abstract class Localizer : ILocalizer
	{
		public abstract bool CanLocalize(object obj);
		public abstract void Localize(object target, string key);

		public abstract void InitializeTable(object target, ICollection<LocalizationTableEntry> table);
		public abstract void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported);

		/// <summary>
		/// Reads the LocalizerAttribute on the localizer's class, including inherited ones; a
		/// localizer without the attribute has priority 0.
		/// </summary>
		public static int GetPriority(ILocalizer localizer)
		{
			var priorityAttribute =
				localizer.GetType().GetCustomAttributes(typeof(LocalizerAttribute), true).FirstOrDefault()
				as LocalizerAttribute;
			// GenericLocalizer uses -32768 and ResourceNodeLocalizer uses -32767, both below this
			// default.
			return priorityAttribute != null ? priorityAttribute.priotity : 0; 
		}
	}

	/// <summary>
	/// Annotates a <see cref="ILocalizer"/> class and controls its priority when running the localizers
	/// to localize a given object.
	/// 
	/// Use this when writing highly specialized localizers that are localizing a specific type compared
	/// to one that's generically(by introspecting objects) localizing.
	/// </summary>
	public class LocalizerAttribute : Attribute
	{
		public LocalizerAttribute()
		{
		}

		/// <summary>
		/// Leaving out the value, through the parameterless constructor, also gives priority 0.
		/// </summary>
		public LocalizerAttribute(int priority)
		{
			this.priotity = priority;
		}

		public int priotity { get; set; }
	}
}
