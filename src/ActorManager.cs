using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameManagerObject(queue = 1)]
	public class ActorManager : ManagerBehaviour<ActorManager>
	{
		public ReadOnlyList<IActor> actors => new ReadOnlyList<IActor>(_actors);

		public event Action<IActor> actorRegistered;
		public event Action<IActor> actorDeregistered;

		[SavegameEntityList]
		private List<IActor> _actors = new List<IActor>();

		private Dictionary<int, IActor> _actorsById = new Dictionary<int, IActor>();

		/// <summary>
		/// Keeps track of the next ID for new actors.
		/// </summary>
		[SavegameSerialized]
		private int _uniqueActorId = 1;

		/// <summary>
		/// Gets the next id for a new actor.
		/// </summary>
		public int GetUniqueActorId()
		{
			// Post-increment gives 1, 2, 3 in order; the counter is saved so ids stay unique after
			// loading.
			return _uniqueActorId++;
		}

		/// <summary>
		/// Removes the passed in actor from this manager.
		/// </summary>
		/// <param name="actor"></param>
		public void DeregisterActor(IActor actor)
		{
			_actors.Remove(actor);
			// The id entry is removed even if the actor was not in the list.
			_actorsById.Remove(actor.id);
			actorDeregistered?.Invoke(actor);
		}

		/// <summary>
		/// Registers the passed in actor to this manager.
		/// </summary>
		/// <param name="actor"></param>
		public void RegisterActor(IActor actor)
		{
			_actors.Add(actor);
			// Registering the same id twice replaces the lookup entry, while the list then holds
			// both actors.
			_actorsById[actor.id] = actor;

			MonoBehaviour monoBehaviourActor = actor as MonoBehaviour;
			// Actors are parented under the manager, keeping local transform values
			// (worldPositionStays false).
			if (monoBehaviourActor != null)
				monoBehaviourActor.transform.SetParent(transform, false);

			actorRegistered?.Invoke(actor);
		}

		public IActor GetActor(int actorId)
		{
			IActor actor;
			if (!_actorsById.TryGetValue(actorId, out actor))
				return null;
			return actor;
		}

		public void AfterSavegameLoad()
		{
			// Only the actor list is saved, so the id lookup is rebuilt from it after loading.
			foreach (IActor actor in _actors)
				_actorsById[actor.id] = actor;
		}
	}
}
