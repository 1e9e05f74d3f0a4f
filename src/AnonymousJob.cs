/*
 * Job whose task list is filled by a delegate given at construction. The obsolete mark flags it as
 * unsupported with savegames.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[Obsolete("This is unsupported when using savegames!")]
	public class AnonymousJob : Job
	{
		private Action<List<Task>> buildTasksLambda;

		public AnonymousJob(Action<List<Task>> buildTasksLambda)
		{
			this.buildTasksLambda = buildTasksLambda;
		}

		protected override void BuildTasks()
		{
			buildTasksLambda(tasks);
		}

		/// <summary>
		/// This job is not pooled, so returning it does nothing.
		/// </summary>
		public override void ReturnToPool()
		{

		}
	}
}
