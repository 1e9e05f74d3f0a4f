using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// One reflective change to a component: a numeric edit of a field or property, or a method
	/// call, plus the matching revert.
	/// </summary>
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
		/// FlattenHierarchy only adds inherited static members; with Instance set, inherited public
		/// instance members are found anyway.
		/// </summary>
		private readonly BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		/// <summary>
		/// For INVOKE_METHOD both outputs are null, since no field or property is touched. A name
		/// matching both a field and a property yields both.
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

		/// <summary>
		/// The component count must exceed componentIndex even when takeAllComponents is set, so
		/// with index 0 an empty match logs or skips. The pooled list is returned on both exit
		/// paths.
		/// </summary>
		public void Execute(global::UnityEngine.GameObject go, bool supressErrors = false)
		{
			List<Component> list = ListPool<Component>.Get();
			global::ProjectAutomata.Utils.GetComponents(go, componentType, list);
			if (list.Count <= componentIndex)
			{
				if (!supressErrors && !ignoreIfComponentIsNotFound)
				{
					global::UnityEngine.Debug.LogError("Tech tree generic unlock effect action cannot find component on action " + this);
				}
				ListPool<Component>.Return(list);
				return;
			}
			if (takeAllComponents)
			{
				foreach (Component item in list)
				{
					_Execute(item, supressErrors);
				}
			}
			else
			{
				Component component = list[componentIndex];
				_Execute(component, supressErrors);
			}
			ListPool<Component>.Return(list);
		}

		/// <summary>
		/// The field or property is looked up on the type named by componentType, not on the
		/// runtime type of the component.
		/// </summary>
		private void _Execute(global::UnityEngine.Component component, bool supressErrors = false)
		{
			if (actionType == global::ProjectAutomata.UnlockEffectActionType.INVOKE_METHOD)
			{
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
				// When both a field and a property match, only the field is read and written.
				bool flag = field != null;
				double num = (flag ? global::ProjectAutomata.ReflectionHelper.ReadNumeric(field, component) : global::ProjectAutomata.ReflectionHelper.ReadNumeric(property, component));
				switch (actionType)
				{
				case global::ProjectAutomata.UnlockEffectActionType.ADD:
					num += operatorValue;
					break;
				case global::ProjectAutomata.UnlockEffectActionType.SUBTRACT:
					num -= operatorValue;
					break;
				case global::ProjectAutomata.UnlockEffectActionType.ADD_PERCENTAGE:
					// operatorValue is a fraction: 0.25 turns 80 into 100, and SUBTRACT_PERCENTAGE
					// with 0.25 turns 80 into 60.
					num += num * operatorValue;
					break;
				case global::ProjectAutomata.UnlockEffectActionType.SUBTRACT_PERCENTAGE:
					num -= num * operatorValue;
					break;
				case global::ProjectAutomata.UnlockEffectActionType.FORMULA:
				{
					// The formula gets the configured operatorValue and the current value, and its
					// result replaces the value.
					global::ProjectAutomata.UnlockEffectActionFormulaArguments a = new global::ProjectAutomata.UnlockEffectActionFormulaArguments(operatorValue, num);
					num = formula.Evaluate(a);
					break;
				}
				}
				if (flag)
				{
					global::ProjectAutomata.ReflectionHelper.WriteNumeric(field, num, component);
				}
				else
				{
					global::ProjectAutomata.ReflectionHelper.WriteNumeric(property, num, component);
				}
			}
		}

		/// <summary>
		/// Instance and prefab components are paired by index, so both objects must list matching
		/// components in the same order.
		/// </summary>
		public void RevertAllAffectedFieldsAndProperties(global::UnityEngine.GameObject prefab, global::UnityEngine.GameObject instance, bool supressErrors = false)
		{
			List<Component> list = ListPool<Component>.Get();
			List<Component> list2 = ListPool<Component>.Get();
			global::ProjectAutomata.Utils.GetComponents(instance, componentType, list);
			global::ProjectAutomata.Utils.GetComponents(prefab, componentType, list2);
			if (list.Count <= componentIndex || list2.Count <= componentIndex)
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
					// Iterates over the prefab's count, so the instance needs at least as many
					// matching components.
					for (int i = 0; i < list2.Count; i++)
					{
						Component prefabComponent = list2[i];
						Component instanceComponent = list[i];
						_RevertAllAffectedFieldsAndProperties(prefabComponent, instanceComponent, supressErrors);
					}
				}
				else
				{
					Component prefabComponent2 = list2[componentIndex];
					Component instanceComponent2 = list[componentIndex];
					_RevertAllAffectedFieldsAndProperties(prefabComponent2, instanceComponent2, supressErrors);
				}
			}
			ListPool<Component>.Return(list);
			ListPool<Component>.Return(list2);
		}

		private void _RevertAllAffectedFieldsAndProperties(global::UnityEngine.Component prefabComponent, global::UnityEngine.Component instanceComponent, bool supressErrors = false)
		{
			// Method actions without a revert method have nothing to undo and return quietly.
			if (actionType == global::ProjectAutomata.UnlockEffectActionType.INVOKE_METHOD)
			{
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
				// The prefab value is copied as is, which undoes every earlier action on this
				// member, not just this one.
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
			return "TechTreeGenericUnlockEffect (" + actionType + ", " + componentType + "[" + componentIndex + "], " + fieldPropertyName + ", " + operatorValue + " | " + methodName + ")";
		}
	}
}
