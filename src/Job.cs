/*
 * Base for vehicle jobs. A subclass fills the task list in BuildTasks, Initialize binds every task
 * to the vehicle and job, and Update runs the tasks in order, moving on whenever the current
 * task's update returns false. A save stores the vehicle and the count of dequeued tasks; on load
 * the list is rebuilt and that many tasks are skipped. JobPool keeps reusable job instances and
 * resets them through Reset.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public abstract class Job
	{
		private const int TASK_QUEUE_CAPACITY = 16;

		public event Action<Job, Task> taskCompleted;

		/// <summary>
		/// The head of the list is the next task to run, since FetchNextTask removes from the
		/// front.
		/// </summary>
		public List<Task> tasks = new List<Task>(TASK_QUEUE_CAPACITY);

		public VehicleTooltipData tooltipData = new VehicleTooltipData();

		[SavegameSerialized]
		protected Vehicle vehicle;
		[SavegameSerialized]
		protected int _dequeuedTaskCount;

		protected Task _currentTask;

		public virtual void Initialize(Vehicle vehicle)
		{
			this.vehicle = vehicle;
			BuildTasks();
			foreach (var task in tasks)
			{
				task.Initialize(vehicle, this);
			}
		}

		/// <summary>
		/// Returns false once no task is left and true while work remains. If a task throws, the
		/// exception is logged and the job moves on to the next task.
		/// </summary>
		public virtual bool Update()
		{
			if (_currentTask == null && !FetchNextTask())
			{
				return false;
			}
			try
			{
				if (!_currentTask.Update())
				{
					taskCompleted?.Invoke(this, _currentTask);
					_currentTask = null;
					// Take the next task at once so a save never counts a finished task as running;
					// one extra count marks that every task has finished.
					if (!FetchNextTask())
					{
						_dequeuedTaskCount++;
					}
					return true;
				}
			}
			catch(Exception ex)
			{
				UnityEngine.Debug.LogError($"{_currentTask.GetType()} threw exception! Getting next task!");
				UnityEngine.Debug.LogException(ex);
				return FetchNextTask();
			}
			return true;
		}

		public virtual void CancelJob()
		{
			ReturnToPool();
		}

		/// <summary>
		/// Each dequeue adds one to _dequeuedTaskCount, which AfterSavegameLoad uses to skip
		/// finished tasks.
		/// </summary>
		private bool FetchNextTask()
		{
			if (tasks.Count == 0)
			{
				_currentTask = null;
				return false;
			}
			_currentTask = tasks[0];
			tasks.RemoveAt(0);
			_dequeuedTaskCount++;
			return true;
		}

		/// <summary>
		/// Example: with five rebuilt tasks and a saved count of 2, task index 1 becomes current
		/// and the first two are removed. A count of 6 means every task had finished, and a count
		/// of 0 leaves Update to fetch the first task.
		/// </summary>
		public virtual void AfterSavegameLoad()
		{
			Initialize(vehicle);
			if (_dequeuedTaskCount > tasks.Count)
			{
				// Every task had finished, so nothing resumes.
				tasks.Clear();
			}
			else if (_dequeuedTaskCount > 0)
			{
				_currentTask = tasks[_dequeuedTaskCount - 1];
				tasks.RemoveRange(0, _dequeuedTaskCount);
			}
			if (_currentTask == null)
			{
				return;
			}
			_currentTask.LoadedFromSavegame();
		}

		public string GenerateJobDebug()
		{
			var sb = new StringBuilder();
			sb.AppendLine($"{GetType()} - {_currentTask?.GetType().Name ?? "NULL"}");
			for (var i = 0; i < tasks.Count; i++)
			{
				var task = tasks[i];
				sb.AppendLine($"{i}: {task.GetType()}");
			}
			return sb.ToString();
		}

		protected abstract void BuildTasks();

		public abstract void ReturnToPool();

		/// <summary>
		/// Called by the pool so a reused job starts with no tasks, vehicle, progress or completion
		/// listeners.
		/// </summary>
		public virtual void Reset()
		{
			tasks.Clear();
			vehicle = null;
			_dequeuedTaskCount = 0;
			_currentTask = null;
			taskCompleted = null;
		}

		public virtual bool IsGoingHome()
		{
			return false;
		}

		public virtual bool DestinationExists()
		{
			return true;
		}
	}

	/// <summary>
	/// Subclasses pass themselves as T, so ReturnToPool puts them back into the matching pool.
	/// </summary>
	public abstract class JobPoolJob<T> : Job where T : JobPoolJob<T>, new()
	{
		public override void ReturnToPool()
		{
			JobPool<T>.Return((T)this);
		}
	}

	public static class JobPool<T> where T : Job, new()
	{
		private static ObjectPool<T> _pool = new ObjectPool<T>(() => new T(), job => job.Reset());

		public static T GetPooled()
		{
			return _pool.Get();
		}

		public static void Return(T job)
		{
			_pool.Return(job);
		}
	}
}
