using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
	/// <summary>
	/// A world generator composition plus the field values the player chose for its steps.
	/// </summary>
	public class WGUserSpecification
	{
		/// <summary>
		/// Names one field of a step type; equal when type and field name are equal.
		/// </summary>
		public class BehaviourFieldIdentifier
		{
			public readonly Type behaviourType;
			public readonly string fieldName;
			public readonly WGBehaviourUserFieldAttribute fieldAttribute;

			public BehaviourFieldIdentifier(Type behaviourType, string fieldName, WGBehaviourUserFieldAttribute fieldAttribute = null)
			{
				this.behaviourType = behaviourType;
				this.fieldName = fieldName;
				this.fieldAttribute = fieldAttribute;
			}

			public override bool Equals(object obj)
			{
				return obj is BehaviourFieldIdentifier other && other.behaviourType == behaviourType && other.fieldName == fieldName;
			}

			public override int GetHashCode()
			{
				return behaviourType.GetHashCode() ^ fieldName.GetHashCode();
			}
		}

		public readonly GameObject composition;
		public readonly Dictionary<BehaviourFieldIdentifier, object> fieldValues;

		public WGUserSpecification(GameObject composition, Dictionary<BehaviourFieldIdentifier, object> fieldValues = null)
		{
			this.composition = composition;
			this.fieldValues = fieldValues ?? new Dictionary<BehaviourFieldIdentifier, object>();
		}

		/// <summary>
		/// A copy of the composition with the chosen values written into its steps.
		/// </summary>
		public GameObject InstantiateParameterizedComposition()
		{
			var instance = Object.Instantiate(composition);
			foreach (var fieldValue in fieldValues)
			{
				var field = fieldValue.Key.behaviourType.GetField(fieldValue.Key.fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				var value = fieldValue.Value == null || field.FieldType.IsInstanceOfType(fieldValue.Value) ? fieldValue.Value : Convert.ChangeType(fieldValue.Value, field.FieldType);
				foreach (var behaviour in instance.GetComponents(fieldValue.Key.behaviourType))
					field.SetValue(behaviour, value);
			}
			return instance;
		}
	}
}
