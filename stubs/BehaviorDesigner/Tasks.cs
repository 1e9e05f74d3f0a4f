// Stand-in for Behavior Designer's tasks (BehaviorDesigner.Runtime.Tasks): a task is started, updated until it stops running, and ended; Sequence and Selector run their children in order.
using System;
using System.Collections.Generic;

namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus
	{
		Inactive,
		Failure,
		Success,
		Running
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TaskNameAttribute : Attribute
	{
		public TaskNameAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TaskCategoryAttribute : Attribute
	{
		public TaskCategoryAttribute(string category) { Category = category; }
		public string Category { get; }
	}

	public abstract class Task
	{
		internal bool running;

		public virtual void OnAwake() { }
		public virtual void OnStart() { }
		public virtual TaskStatus OnUpdate() => TaskStatus.Success;
		public virtual void OnEnd() { }

		// One step: OnStart when the task was not running, then OnUpdate, then OnEnd once it stops running.
		internal TaskStatus Tick()
		{
			if (!running)
			{
				running = true;
				OnStart();
			}
			TaskStatus status = OnUpdate();
			if (status != TaskStatus.Running)
				Stop();
			return status;
		}

		internal virtual void Stop()
		{
			if (!running)
				return;
			running = false;
			OnEnd();
		}
	}

	public abstract class Action : Task
	{
	}

	public abstract class ParentTask : Task
	{
		public List<Task> Children { get; } = new List<Task>();

		internal override void Stop()
		{
			foreach (Task child in Children)
				child.Stop();
			base.Stop();
		}
	}

	public abstract class Composite : ParentTask
	{
		private int _current;

		// Runs the children from the current one on, while each answers 'carryOn'; a running child is resumed at the next tick.
		protected TaskStatus RunChildren(TaskStatus carryOn)
		{
			for (; _current < Children.Count; _current++)
			{
				TaskStatus status = Children[_current].Tick();
				if (status != carryOn)
					return status;
			}
			return carryOn;
		}

		public override void OnStart() => _current = 0;
	}

	// Succeeds when every child succeeds; fails at the first child that fails.
	public class Sequence : Composite
	{
		public override TaskStatus OnUpdate() => RunChildren(TaskStatus.Success);
	}

	// Succeeds at the first child that succeeds; fails when every child fails.
	public class Selector : Composite
	{
		public override TaskStatus OnUpdate() => RunChildren(TaskStatus.Failure);
	}
}
