/*
 * Applies tech-tree unlock effects to the game object it sits on. Awake gathers effects from child
 * objects and from the global effect collections. Initialize finds the owning actor and registers
 * with that actor's tech tree agent through TechTreeManager. OnGenericUnlock runs each matching
 * effect once, after first reverting any effects the incoming unlock overrides. When the owner
 * changes, every executed effect is reverted and the user registers with the new owner.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	/// <summary>
	/// A component that attaches itself to a target object with an unlockable feature (like building) and takes care of making the feature available once unlocked. This component should be attached to any thing related to player's actions, which can be unlocked via tech tree, tree such as buildable items, or upgrades.
	/// </summary>
	public class TechTreeUser : MonoBehaviour
	{
		public GameObject prefab
		{
			get
			{
				// Loaded from Resources by prefabPath on first access and then cached;
				// ReferenceEquals bypasses Unity's overloaded null check, so a destroyed cached
				// object is not reloaded.
				if (ReferenceEquals(this._prefab, null))
				{
					_prefab = Resources.Load<GameObject>(prefabPath);
				}
				return _prefab;
			}
		}

		[Header("Configuration")]
		[SerializeField] [FormerlySerializedAs("m_prefab")] public string prefabPath;

		[FormerlySerializedAs("_effectsPrefabs")]
		[FormerlySerializedAs("effectCollections")]
		public TechTreeEffectCollection[] globalEffects;

		private GameObject _prefab;
		[Header("Debugging")]
		[SerializeField] private TechTreeGenericUnlockEffect[] _effects;
		[SerializeField] private List<TechTreeGenericUnlockEffect> _executedEffects;

		private bool _isInitialized;

		public void TryApplyingUnlockEffects(GameObject go, ITechTreeAgent techTree)
		{
			// Effects whose unlock is overridden by another effect's unlock are skipped, and the
			// pooled list is handed back once used.
			var preAlloc = TechTreeHelper.ExcludeOverridden(this._effects, e => e.genericUnlock);

			foreach (var e in preAlloc)
			{
				if (techTree.IsUnlocked(e.genericUnlock)) e.Execute(go, true);
			}
			ListPool<TechTreeGenericUnlockEffect>.Return(preAlloc);
		}

		private LazyComponentRef<IActorOwned> _actorOwned;

		private IActorOwned actorOwned => (_actorOwned.Get(this));

		private void Awake()
		{
			var globals = globalEffects.SelectMany(collection => collection.GetComponents<TechTreeGenericUnlockEffect>());
			var locals = this.GetComponentsInChildren<TechTreeGenericUnlockEffect>();
			var allEffects = locals.Concat(globals);

			this._effects = allEffects.ToArray();
			this._executedEffects = new List<TechTreeGenericUnlockEffect>();
		}

		public void Initialize()
		{
			// Repeated calls are ignored, so the owner-change handler is subscribed only once.
			if (this._isInitialized) return;

			// The owner of an owned object takes precedence; otherwise the actor on this object is
			// used, and with neither the component destroys itself.
			IActor actor = this.actorOwned?.GetOwner();
			if (ReferenceEquals(actor, null))
			{
				actor = this.GetComponent<IActor>();
				if (ReferenceEquals(actor, null))
				{
					Debug.LogError("Could not resolve actor for tech tree user!");
					Destroy(this);
					return;
				}
			}
			
			this.RegisterWithActor(actor);

			if (!ReferenceEquals(this.actorOwned, null))
			{
				this.actorOwned.onOwnerChanged += this.OnOwnerChanged;
			}

			this._isInitialized = true;
		}

		public void OnGenericUnlock(TechTreeGenericUnlock genericUnlock)
		{
			// Overridden unlocks are reverted before the new effects run, so their changes are not
			// stacked under the replacement.
			if (genericUnlock.overrides != null && genericUnlock.overrides.Length > 0)
			{
				this.RevertUnlocks(genericUnlock.overrides);
			}
			
			foreach (var e in _effects)
			{
				if (ReferenceEquals(e.genericUnlock, genericUnlock))
				{
					// Effects are compared by reference, and a second run of the same effect is
					// refused.
					if (this._executedEffects.ContainsReference(e))
					{
						Debug.LogError("Tried to execute a generic unlock effect twice! Skipping...");
					}
					else
					{
						e.Execute(gameObject, false);
						this._executedEffects.Add(e);
					}
				}
			}
		}

		private void RevertUnlocks(TechTreeGenericUnlock[] genericUnlocks)
		{
			// Backup
			var toRetain = ListPool<TechTreeGenericUnlockEffect>.Get();
			// Every executed effect is reverted, then the kept ones are re-executed in order, so the removed
			// effects' changes drop out of the stacked result.
			foreach (var effect in this._executedEffects)
			{
				effect.RevertAllAffectedFieldsAndProperties(this.prefab, this.gameObject);
				if (!genericUnlocks.Contains(effect.genericUnlock))
				{
					toRetain.Add(effect);
				}
			}
			
			// Excecute retained effects
			this._executedEffects.Clear();
			// Re-running the kept effects in their original order rebuilds the result; with A, B
			// and C executed and B overridden, all three are reverted, then A and C run again.
			foreach (var retained in toRetain)
			{
				this._executedEffects.Add(retained);
				retained.Execute(this.gameObject, false);
			}
			
			ListPool<TechTreeGenericUnlockEffect>.Return(toRetain);
		}

		private void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
		{
			// Deregister old
			if (ReferenceEquals(oldOwner, null)) TechTreeManager.instance.DeregisterUser(this);
			// The previous owner's tech tree agent, if it has one, is looked up so this user can
			// be deregistered from it.
			var techTreeAgent = ReferenceEquals(oldOwner, null) ? null : oldOwner.Get<ITechTreeAgent>();
			if (techTreeAgent != null) TechTreeManager.instance.DeregisterUser(this, techTreeAgent);
			
			// Revert changes
			this.RevertAllExecutedEffects();
			
			this.RegisterWithActor(newOwner);
		}

		private void RevertAllExecutedEffects()
		{
			foreach (var effect in this._executedEffects)
			{
				effect.RevertAllAffectedFieldsAndProperties(this.prefab, this.gameObject);
			}
			
			this._executedEffects.Clear();
		}

		private void RegisterWithActor(IActor actor)
		{
			var techTreeAgent = actor.Get<ITechTreeAgent>();
			if (techTreeAgent != null) TechTreeManager.instance.RegisterUser(this, techTreeAgent);

			// The component stays enabled only while its actor has a tech tree agent.
			this.enabled = techTreeAgent != null;
		}

		public void OnDestroy()
		{
			if (TechTreeManager.instance != null)
			{
				TechTreeManager.instance.DeregisterUser(this);
			}
		}

		[ContextMenu("Init prefab as this.gameObject")]
		public void InitPrefab()
		{
		}

		[ContextMenu("Clean Up")]
		public void CleanUp()
		{
			var effects = this.GetComponentsInChildren<TechTreeGenericUnlockEffect>();
			foreach (var effect in effects)
			{
				// Only effects with no unlock assigned are removed, and they are destroyed on
				// assets as well.
				if (effect.genericUnlock) continue;
				DestroyImmediate(effect, true);
				Debug.LogFormat("Removed effect on '{0}' game object.", this.gameObject);
			}
		}
	}
}
