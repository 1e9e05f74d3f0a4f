/*
 * Base for actor components: keeps the actor passed to OnActorAwake and gives OnWorldBecameReady
 * an empty default.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class ActorComponent : MonoBehaviour, IActorComponent
	{
		public IActor actor { get; private set; }

		#region MonoBehaviour

		public virtual void OnActorAwake(IActor actor)
		{
			this.actor = actor;
		}

		public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
		}

		#endregion
	}
}
