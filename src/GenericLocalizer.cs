using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace ProjectAutomata
{
	/// <summary>
	/// Abstract base class for generic localizers. This class allows localizers
	/// to reuse code for exporting and localizing objects by figuring out which
	/// serializable fields and properties on those objects need to be localized.
	/// 
	/// Subclasses are expected to finish all of the abstract methods for generic localization.
	/// </summary>
	[Localizer(-32768)]
	public abstract class GenericLocalizer : Localizer
	{
		/// <summary>
		/// Gets the prefix that this object should use. For example <see cref="Car"/> might 
		/// return "cars" while <see cref="Person"/> returns "people".
		/// </summary>
		protected abstract string GetKeyPrefix(object target);

		/// <summary>
		/// Lists of strings get one key per element, "&lt;field key&gt;.element&lt;index&gt;",
		/// matching the keys Export writes.
		/// </summary>
		public override void Localize(object target, string key)
		{
			InvokeOnLocalizableFields(target, GetKeyPrefix(target), (o, f, k) =>
			{
				if (f.FieldType == typeof(string))
				{
					f.SetValue(o, I18n.Get(k, (string)f.GetValue(o)));
				}
				else
				{
					var list = (IList)f.GetValue(o);
					for (int i = 0; i < list.Count; ++i)
					{
						var elementKey = string.Format("{0}.element{1}", k, i);
						list[i] = I18n.Get(elementKey, (string)list[i]);
					}
				}
			});
		}

		public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
		{
			table.Add(new LocalizationTableEntry(target.GetType().Name, (UnityEngine.Object)target));
		}

		public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
		{
			// Text is cleaned up before export but not before lookup, so cleanup must not change
			// the key a value is stored under.
			InvokeOnLocalizableFields(target, GetKeyPrefix(target), (o, f, k) =>
			{
				if (f.FieldType == typeof(string))
				{
					var text = LocalizationUtility.CleanUpText((string)f.GetValue(o));
					exported.Add(new LanguageData.LanguageKey(k, text));
				}
				else
				{
					var list = (IList)f.GetValue(o);
					for (int i = 0; i < list.Count; ++i)
					{
						var elementKey = string.Format("{0}.element{1}", k, i);
						var text = LocalizationUtility.CleanUpText((string)list[i]);
						exported.Add(new LanguageData.LanguageKey(elementKey, text));
					}
				}
			});
		}

		private void InvokeOnLocalizableFields(object target, string keyPrefix, Action<object, FieldInfo, string> action)
		{
			// Null objects and null nested fields end the recursion without doing anything.
			if (target == null)
			{
				return;
			}

			// Walks public and private instance fields, so private serialized fields are localized
			// too.
			var fields = target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
			foreach (var field in fields)
			{
				if (!IsLocalizedField(field))
				{
					continue;
				}

				var type = field.FieldType;
				if (type == typeof(string))
				{
					// This is a text field, so localize it
					var fullKey = LocalizationUtility.CleanUpKey(string.Format("{0}.{1}", keyPrefix, field.Name));
					action(target, field, fullKey);
				}
				else if (typeof(IList).IsAssignableFrom(type))
				{
					// This is a collection.
					// First figure out if we can localize the collection ourselves or if we need to
					// delegate the work to the collection's elements.
					var collection = (IList)field.GetValue(target);
					// A list with no string elements, including an empty list or one holding only
					// nulls, is treated as a list of objects and recursed into.
					bool isSimpleStringCollection = collection.OfType<string>().Any();
					if (isSimpleStringCollection)
					{
						// Yep, we can localize this collection ourselves because its just a list of strings
						action(target, field, string.Format("{0}.{1}", keyPrefix, field.Name));
					}
					else
					{
						int i = 0;
						foreach (var element in collection)
						{
							var localizedKey = LocalizationUtility.CleanUpKey(
								string.Format("{0}.{1}.element{2}", keyPrefix, field.Name, i++));
							InvokeOnLocalizableFields(element, localizedKey, action);
						}
					}
				}
				else
				{
					// Otherwise, we don't know how to localize this object.
					// Recurse and try again to see if we can find any localizable
					// values in this object
					string fullKey = LocalizationUtility.CleanUpKey(string.Format("{0}.{1}", keyPrefix, field.Name));
					// Recursion only reaches types marked with LocalizedTypeAttribute, because
					// IsLocalizedField filters everything else out first.
					InvokeOnLocalizableFields(field.GetValue(target), fullKey, action);
				}
			}
		}

		/// <summary>
		/// Determine if the given field is one that should be localized.
		/// </summary>
		protected bool IsLocalizedField(FieldInfo field)
		{
			return !field.GetCustomAttributes(typeof(NonLocalizedFieldAttribute)).Any() &&
					IsLocalizedType(field.FieldType);
		}

		/// <summary>
		/// Determine if the specified type should be localized. For example, a string 
		/// should be localized, but a float isn't, nor is a custom class.
		/// </summary>
		protected bool IsLocalizedType(Type type)
		{
			// Arrays and List<T> count only when the element type is string or carries
			// LocalizedTypeAttribute; other collections are ignored.
			if (type == typeof(string))
			{
				return true;
			}
			else if (HasLocalizedTypeAttribute(type))
			{
				return true;
			}
			else if (type.IsArray)
			{
				var elementType = type.GetElementType();
				return elementType == typeof(string) || HasLocalizedTypeAttribute(elementType);
			}
			else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var typeParameter = type.GetGenericArguments()[0];
				return typeParameter == typeof(string) || HasLocalizedTypeAttribute(typeParameter);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Determine if the given type has a <see cref="LocalizedTypeAttribute"/>.
		/// </summary>
		protected bool HasLocalizedTypeAttribute(Type type)
		{
			return type.GetCustomAttributes(typeof(LocalizedTypeAttribute), true).Any();
		}
	}
}
