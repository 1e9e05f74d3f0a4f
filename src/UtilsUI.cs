using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ProjectAutomata
{
	/// <summary>
	/// The helpers of Utils that the UI, help and tutorial files use.
	/// </summary>
	public static partial class Utils
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (T item in items)
				action(item);
		}

		public static bool Any<T>(IEnumerable<T> items, Func<T, bool> predicate)
		{
			return items.Any(predicate);
		}

		public static string[] GetEnumValuesStringArray(Type enumType)
		{
			return Enum.GetNames(enumType);
		}

		/// <summary>
		/// Removes every entry whose value equals value.
		/// </summary>
		public static void RemoveByValue<K, V>(IDictionary<K, V> dictionary, V value)
		{
			foreach (K key in dictionary.Where(kv => Equals(kv.Value, value)).Select(kv => kv.Key).ToList())
				dictionary.Remove(key);
		}

		/// <summary>
		/// Replaces each {name} in text with the argument of that name; other tokens go to
		/// fallback, or stay as they are without one.
		/// </summary>
		public static string ReplaceParameters(string text, IDictionary<string, object> arguments, MatchEvaluator fallback = null)
		{
			return Regex.Replace(text ?? string.Empty, @"\{[^{}]+\}", match =>
			{
				object value;
				if (arguments != null && arguments.TryGetValue(match.Value.Substring(1, match.Value.Length - 2), out value))
					return value == null ? string.Empty : value.ToString();
				return fallback != null ? fallback(match) : match.Value;
			});
		}
	}
}
