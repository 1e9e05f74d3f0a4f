/*
 * Spreads prefab instantiation over frames. During play, EnqueueInstantiation appends a request,
 * and LateUpdate instantiates queued prefabs in first-in, first-out order, passing each new object
 * to its callback; outside play mode a request runs at once. OnBeforeSavegameSave empties the
 * queue synchronously. The static instance is set in Awake, or found by searching the scene on
 * first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class InstantiationManager : MonoBehaviour
	{
		public static InstantiationManager instance
		{
			get
			{
				if (InstantiationManager._instance == null)
				{
					InstantiationManager._instance = UnityEngine.Object.FindObjectOfType<InstantiationManager>();
				}
				return InstantiationManager._instance;
			}
		}

		public void Awake()
		{
			InstantiationManager._instance = this;
		}

		/// <summary>
		/// The null-prefab check runs after context has been defaulted; a destroyed prefab also
		/// compares equal to null under Unity's equality and is rejected the same way.
		/// </summary>
		public void EnqueueInstantiation(GameObject prefab, Action<GameObject> callback = null, GameObject context = null)
		{
			if (context == null)
			{
				context = base.gameObject;
			}
			if (prefab == null)
			{
				throw new NullReferenceException("Instantiation enqueue prefab cannot be null!");
			}
			InstantiationManager.InstantiationQueueEntry instantiationQueueEntry = new InstantiationManager.InstantiationQueueEntry
			{
				callback = callback,
				prefab = prefab,
				context = context
			};
			if (Application.isPlaying)
			{
				this.instantiationQueue.AddLast(instantiationQueueEntry);
				return;
			}
			this.RunInstantiation(instantiationQueueEntry);
		}

		public void LateUpdate()
		{
			if (this.instantiationQueue.Count == 0)
			{
				return;
			}
			// minInstantiationsPerFrame acts as a per-frame cap: with 10 per frame and 25 queued,
			// successive frames run 10, 10 and 5, and a value of 0 or less runs none.
			for (int i = 0; i < this.minInstantiationsPerFrame; i++)
			{
				if (this.instantiationQueue.Count == 0)
				{
					return;
				}
				// Removed before running, so an exception from a callback does not leave the
				// entry at the head to be run again next frame.
				InstantiationManager.InstantiationQueueEntry entry = this.instantiationQueue.First.Value;
				this.instantiationQueue.RemoveFirst();
				this.RunInstantiation(entry);
			}
		}

		private void RunInstantiation(InstantiationManager.InstantiationQueueEntry instantiation)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(instantiation.prefab);
			if (instantiation.callback != null)
			{
				instantiation.callback(gameObject);
			}
		}

		public void OnBeforeSavegameSave()
		{
			// Because Count is re-checked on each pass, entries that callbacks enqueue during the
			// drain are also run before this method returns.
			while (this.instantiationQueue.Count > 0)
			{
				InstantiationManager.InstantiationQueueEntry entry = this.instantiationQueue.First.Value;
				this.instantiationQueue.RemoveFirst();
				this.RunInstantiation(entry);
			}
		}

		private static InstantiationManager _instance;

		[Header("Settings")]
		public int minInstantiationsPerFrame = 10;

		private LinkedList<InstantiationManager.InstantiationQueueEntry> instantiationQueue = new LinkedList<InstantiationManager.InstantiationQueueEntry>();

		public class InstantiationQueueEntry
		{
			public GameObject prefab;

			public Action<GameObject> callback;

			public GameObject context;
		}
	}
}
