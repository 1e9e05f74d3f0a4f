/*
 * Describes one reflective change to components on a game object. The change either calls a named
 * method, or reads a numeric field or property, combines it with operatorValue or a formula, and
 * writes it back. Execute picks components by type name and index, and _Execute does the work on
 * each one. The revert path pairs prefab and instance components by position and either copies the
 * prefab's value back or calls a revert method. Component lists are borrowed from ListPool and
 * returned on each normal exit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata
{
	[global::System.Serializable]
	public class TechTreeGenericUnlockEffectAction
	{
		public global::ProjectAutomata.UnlockEffectActionType actionType;

		public bool takeAllComponents;

		public string componentType;

		public int componentIndex;

		public string fieldPropertyName;

		public double operatorValue;

		[global::ProjectAutomata.GameDataObjectProperty(typeof(global::ProjectAutomata.Formula), null)]
		public global::ProjectAutomata.Formula formula;

		public string methodName;

		public string revertMethodName;

		public bool ignoreIfComponentIsNotFound;

		/// <summary>
		/// Matches public and non-public instance members by name. Static members are not searched
		/// because Static is absent.
		/// </summary>
		private readonly BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		/// <summary>
		/// For method actions both outputs are null. Otherwise the same name is looked up both as a
		/// field and as a property, and callers treat null in both as not found.
		/// </summary>
		public void GetModifiedFieldProperty(global::System.Type type, out global::System.Reflection.FieldInfo field, out global::System.Reflection.PropertyInfo property, bool supressErrors = false)
		{
			if (actionType == global::ProjectAutomata.UnlockEffectActionType.INVOKE_METHOD)
			{
				field = null;
				property = null;
			}
			else
			{
				field = type.GetField(fieldPropertyName, bindingFlags);
				property = type.GetProperty(fieldPropertyName, bindingFlags);
			}
		}

		public void Execute(global::UnityEngine.GameObject go, bool supressErrors = false)
		{
			List<Component> components = ListPool<Component>.Get();
			global::ProjectAutomata.Utils.GetComponents(go, componentType, components);
			// The index check comes first even when takeAllComponents is set. An all-components
			// action therefore still needs more than componentIndex matches; with index 0, that
			// means at least one.
			if (components.Count <= componentIndex)
			{
				if (!supressErrors && !ignoreIfComponentIsNotFound)
				{
					global::UnityEngine.Debug.LogError("Tech tree generic unlock effect action cannot find component on action " + this);
				}
				// The pooled list goes back to the pool before the early exit too.
				ListPool<Component>.Return(components);
				return;
			}
			if (takeAllComponents)
			{
				// Each matching component gets the change, read and written on its own.
				foreach (Component component in components)
				{
					_Execute(component, supressErrors);
				}
			}
			else
			{
				Component component = components[componentIndex];
				_Execute(component, supressErrors);
			}
			ListPool<Component>.Return(components);
		}

		private void _Execute(global::UnityEngine.Component component, bool supressErrors = false)
		{
			if (actionType == global::ProjectAutomata.UnlockEffectActionType.INVOKE_METHOD)
			{
				// The method is looked up on the component's runtime type rather than on
				// componentType. It is invoked with no arguments, so it must take none.
				global::System.Reflection.MethodInfo method = component.GetType().GetMethod(methodName, bindingFlags);
				if (method == null)
				{
					if (!supressErrors)
					{
						global::UnityEngine.Debug.LogError("Tech tree generic unlock effect action cannot find method on action " + this);
					}
				}
				else
				{
					method.Invoke(component, null);
				}
			}
			else
			{
				// The member lookup uses the type named by componentType, not component.GetType(),
				// so the member must be visible from that named type.
				global::System.Type typeByName = global::ProjectAutomata.Utils.GetTypeByName(componentType);
				global::System.Reflection.FieldInfo field;
				global::System.Reflection.PropertyInfo property;
				GetModifiedFieldProperty(typeByName, out field, out property, supressErrors);
				if (field == null && property == null)
				{
					if (!supressErrors)
					{
						global::UnityEngine.Debug.LogError("Tech tree generic unlock effect action cannot find field or property on action " + this);
					}
					return;
				}
				bool isField = field != null;
				// The current value is read as a double whatever its declared numeric type, and
				// written back the same way below.
				double value = (isField ? global::ProjectAutomata.ReflectionHelper.ReadNumeric(field, component) : global::ProjectAutomata.ReflectionHelper.ReadNumeric(property, component));
				// With a value of 200 and operatorValue 0.25, ADD gives 200.25, ADD_PERCENTAGE
				// gives 250 and SUBTRACT_PERCENTAGE gives 150. For the percentage cases
				// operatorValue is a fraction, not a percent. An action type with no case here
				// writes back the value as read.
				switch (actionType)
				{
				case global::ProjectAutomata.UnlockEffectActionType.ADD:
					value += operatorValue;
					break;
				case global::ProjectAutomata.UnlockEffectActionType.SUBTRACT:
					value -= operatorValue;
					break;
				case global::ProjectAutomata.UnlockEffectActionType.ADD_PERCENTAGE:
					value += value * operatorValue;
					break;
				case global::ProjectAutomata.UnlockEffectActionType.SUBTRACT_PERCENTAGE:
					value -= value * operatorValue;
					break;
				case global::ProjectAutomata.UnlockEffectActionType.FORMULA:
				{
					// The formula receives both operatorValue and the current value, and its
					// result replaces the value outright.
					global::ProjectAutomata.UnlockEffectActionFormulaArguments formulaArguments = new global::ProjectAutomata.UnlockEffectActionFormulaArguments(operatorValue, value);
					value = formula.Evaluate(formulaArguments);
					break;
				}
				}
				if (isField)
				{
					global::ProjectAutomata.ReflectionHelper.WriteNumeric(field, value, component);
				}
				else
				{
					global::ProjectAutomata.ReflectionHelper.WriteNumeric(property, value, component);
				}
			}
		}

		public void RevertAllAffectedFieldsAndProperties(global::UnityEngine.GameObject prefab, global::UnityEngine.GameObject instance, bool supressErrors = false)
		{
			List<Component> instanceComponents = ListPool<Component>.Get();
			List<Component> prefabComponents = ListPool<Component>.Get();
			global::ProjectAutomata.Utils.GetComponents(instance, componentType, instanceComponents);
			global::ProjectAutomata.Utils.GetComponents(prefab, componentType, prefabComponents);
			// Both objects need more than componentIndex matches; otherwise nothing is reverted
			// for this action.
			if (instanceComponents.Count <= componentIndex || prefabComponents.Count <= componentIndex)
			{
				if (!supressErrors && !ignoreIfComponentIsNotFound)
				{
					global::UnityEngine.Debug.LogError("Tech tree generic unlock effect action cannot find component on reverting action " + this);
				}
			}
			else
			{
				if (takeAllComponents)
				{
					// Components are paired by position across the prefab's count, so the instance
					// is expected to have at least as many matches as the prefab.
					for (int i = 0; i < prefabComponents.Count; i++)
					{
						Component prefabComponent = prefabComponents[i];
						Component instanceComponent = instanceComponents[i];
						_RevertAllAffectedFieldsAndProperties(prefabComponent, instanceComponent, supressErrors);
					}
				}
				else
				{
					Component prefabComponent = prefabComponents[componentIndex];
					Component instanceComponent = instanceComponents[componentIndex];
					_RevertAllAffectedFieldsAndProperties(prefabComponent, instanceComponent, supressErrors);
				}
			}
			ListPool<Component>.Return(instanceComponents);
			ListPool<Component>.Return(prefabComponents);
		}

		private void _RevertAllAffectedFieldsAndProperties(global::UnityEngine.Component prefabComponent, global::UnityEngine.Component instanceComponent, bool supressErrors = false)
		{
			if (actionType == global::ProjectAutomata.UnlockEffectActionType.INVOKE_METHOD)
			{
				// A method action with no revert method name has nothing to undo and is skipped
				// without a log.
				if (string.IsNullOrEmpty(revertMethodName))
				{
					return;
				}
				global::System.Reflection.MethodInfo method = instanceComponent.GetType().GetMethod(revertMethodName, bindingFlags);
				if (method == null)
				{
					if (!supressErrors)
					{
						global::UnityEngine.Debug.LogError("Tech tree generic unlock effect action cannot find method on action " + this);
					}
				}
				else
				{
					method.Invoke(instanceComponent, null);
				}
			}
			else
			{
				global::System.Type typeByName = global::ProjectAutomata.Utils.GetTypeByName(componentType);
				global::System.Reflection.FieldInfo field;
				global::System.Reflection.PropertyInfo property;
				GetModifiedFieldProperty(typeByName, out field, out property, supressErrors);
				if (field == null && property == null)
				{
					if (!supressErrors)
					{
						global::UnityEngine.Debug.LogError("Tech tree generic unlock effect action cannot find field or property on reverting action " + this);
					}
					return;
				}
				// Revert copies the prefab's value instead of applying the inverse operation.
				// Stacked changes therefore all undo in one step: a prefab value of 200 raised
				// twice by ADD_PERCENTAGE 0.25 to 312.5 returns straight to 200.
				if (field != null)
				{
					field.SetValue(instanceComponent, field.GetValue(prefabComponent));
				}
				if (property != null)
				{
					property.SetValue(instanceComponent, property.GetValue(prefabComponent, null), null);
				}
			}
		}

		public override string ToString()
		{
			// Used in the error messages above to identify the failing action by its settings.
			return "TechTreeGenericUnlockEffect (" + actionType + ", " + componentType + "[" + componentIndex + "], " + fieldPropertyName + ", " + operatorValue + " | " + methodName + ")";
		}
	}
}
