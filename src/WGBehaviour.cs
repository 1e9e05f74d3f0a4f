using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// One step of world generation, a component of a composition game object. World.Generate
	/// runs the enabled steps by ascending queue number; steps with the same number form a stage.
	/// Work that must touch scene objects is queued with EnqueueMainThreadAction and runs after
	/// every stage has succeeded.
	/// </summary>
	public abstract class WGBehaviour : MonoBehaviour
	{
		public int queue;

		private readonly List<Action> _mainThreadActions = new List<Action>();

		public virtual void Initialize(World world)
		{
			_mainThreadActions.Clear();
		}

		public virtual bool CanBeExecuted()
		{
			return true;
		}

		public virtual void PreGenerateQueue()
		{
		}

		public virtual void PostGenerateQueue()
		{
		}

		public WGResult Generate()
		{
			return DoGenerate();
		}

		protected abstract WGResult DoGenerate();

		protected void EnqueueMainThreadAction(Action action)
		{
			_mainThreadActions.Add(action);
		}

		public IEnumerable<Action> GetMainThreadActions()
		{
			return _mainThreadActions;
		}

		/// <summary>
		/// The composition's step of type T, its own or one it refers to through a
		/// WGBehaviourExternal; null if it has none.
		/// </summary>
		public static T GetBehaviour<T>(GameObject composition) where T : WGBehaviour
		{
			if (!composition)
				return null;
			var own = composition.GetComponent<T>();
			return own ? own : composition.GetComponents<WGBehaviourExternal>().Select(e => e.external as T).FirstOrDefault(b => b);
		}
	}
}
