// Stand-in for Behavior Designer's runtime (BehaviorDesigner.Runtime): shared variables, the BehaviorTree component that runs a tree of tasks, and the manager that ticks it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public abstract class SharedVariable
	{
		// A named variable is shared by every task of the tree that names it; an unnamed one is the task's own.
		public string Name { get; set; }
		public abstract object GetValue();
		public abstract void SetValue(object value);
	}

	public abstract class SharedVariable<T> : SharedVariable
	{
		protected T mValue;
		public T Value { get => mValue; set => mValue = value; }
		public override object GetValue() => mValue;
		public override void SetValue(object value) => mValue = (T)value;
	}

	internal class SharedObject : SharedVariable<object>
	{
	}

	/// <summary>
	/// Runs RootTask (set by the scene setup). On first use each tree takes its own copy of the
	/// task graph, binds the tasks' shared variable fields by name (a field left null gets a
	/// variable named after the field) and calls OnAwake on every task.
	/// </summary>
	public class BehaviorTree : MonoBehaviour
	{
		public Task RootTask;

		// The running state is kept outside the component, so that Instantiate copies only RootTask, as the engine copies only serialized data.
		private class Live
		{
			public TaskStatus status;
			public Task source;
			public Task root;
			public Dictionary<string, SharedVariable> variables;
		}

		private static readonly ConditionalWeakTable<BehaviorTree, Live> lives = new ConditionalWeakTable<BehaviorTree, Live>();
		private Live live => lives.GetValue(this, _ => new Live());

		public TaskStatus ExecutionStatus { get => live.status; set => live.status = value; }

		public void EnableBehavior()
		{
			if (Bind().root != null)
				ExecutionStatus = TaskStatus.Running;
		}

		public void DisableBehavior()
		{
			live.root?.Stop();
			if (ExecutionStatus == TaskStatus.Running)
				ExecutionStatus = TaskStatus.Inactive;
		}

		public SharedVariable GetVariable(string name)
		{
			Bind().variables.TryGetValue(name, out SharedVariable variable);
			return variable;
		}

		public void SetVariableValue(string name, object value)
		{
			Dictionary<string, SharedVariable> variables = Bind().variables;
			if (!variables.TryGetValue(name, out SharedVariable variable))
				variables[name] = variable = new SharedObject { Name = name };
			variable.SetValue(value);
		}

		// One pass: runs the tree until a task is still running or the root has finished.
		internal void Tick()
		{
			if (ExecutionStatus != TaskStatus.Running || live.root == null)
				return;
			TaskStatus status = live.root.Tick();
			if (status != TaskStatus.Running)
				ExecutionStatus = status;
		}

		private Live Bind()
		{
			Live live = this.live;
			if (live.variables != null && ReferenceEquals(live.source, RootTask))
				return live;
			live.source = RootTask;
			live.variables = new Dictionary<string, SharedVariable>();
			live.root = (Task)Copy(RootTask, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
			List<Task> tasks = new List<Task>();
			Collect(live.root, tasks);
			foreach (Task task in tasks)
				BindVariables(task, live.variables);
			foreach (Task task in tasks)
				task.OnAwake();
			return live;
		}

		private static void Collect(Task task, List<Task> tasks)
		{
			if (task == null)
				return;
			tasks.Add(task);
			if (task is ParentTask parent)
				foreach (Task child in parent.Children)
					Collect(child, tasks);
		}

		private static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (; type != null && type != typeof(object); type = type.BaseType)
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return field;
		}

		private static object Copy(object value, Dictionary<object, object> map)
		{
			if (!(value is Task || value is SharedVariable || value is List<Task>))
				return value;
			if (map.TryGetValue(value, out object copy))
				return copy;
			if (value is List<Task> list)
			{
				List<Task> listCopy = new List<Task>();
				map[value] = listCopy;
				foreach (Task task in list)
					listCopy.Add((Task)Copy(task, map));
				return listCopy;
			}
			copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
			map[value] = copy;
			foreach (FieldInfo field in Fields(value.GetType()))
				if (!field.FieldType.IsValueType)
					field.SetValue(copy, Copy(field.GetValue(value), map));
			return copy;
		}

		private static void BindVariables(Task task, Dictionary<string, SharedVariable> variables)
		{
			foreach (FieldInfo field in Fields(task.GetType()))
			{
				if (!typeof(SharedVariable).IsAssignableFrom(field.FieldType))
					continue;
				SharedVariable variable = (SharedVariable)field.GetValue(task);
				if (variable == null)
				{
					if (field.FieldType.IsAbstract)
						continue;
					variable = (SharedVariable)Activator.CreateInstance(field.FieldType);
					variable.Name = field.Name;
				}
				if (!string.IsNullOrEmpty(variable.Name))
				{
					if (!variables.TryGetValue(variable.Name, out SharedVariable shared) || shared is SharedObject)
					{
						if (shared != null)
							variable.SetValue(shared.GetValue());
						variables[variable.Name] = variable;
					}
					else if (field.FieldType.IsInstanceOfType(shared))
						variable = shared;
					else
						throw new InvalidOperationException($"Tree variable \"{variable.Name}\" is a {shared.GetType().Name}, not a {field.FieldType.Name}.");
				}
				field.SetValue(task, variable);
			}
		}
	}

	public class BehaviorManager
	{
		public static readonly BehaviorManager instance = new BehaviorManager();

		public void Tick(BehaviorTree behavior) => behavior.Tick();
	}
}
