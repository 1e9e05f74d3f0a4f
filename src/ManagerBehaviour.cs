/*
 * Generic singleton base for scene managers. Enabling a component registers it as the shared
 * instance; disabling clears the instance only if it is the current one; destroying clears it and
 * resets the search throttle. When nothing is registered, the getter falls back to a scene search.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	public class ManagerBehaviour<T> : MonoBehaviour where T : ManagerBehaviour<T>
	{
		public static T instance
		{
			get
			{
				if (object.ReferenceEquals(ManagerBehaviour<T>._instance, null))
				{
					// The FindObjectOfType search runs only when the last search was more than one
					// frame ago, rate-limiting repeated misses.
					if (ManagerBehaviour<T>._lastSearchCheckFrameCount < Time.frameCount - 1)
					{
						ManagerBehaviour<T>._instance = UnityEngine.Object.FindObjectOfType<T>();
						ManagerBehaviour<T>._lastSearchCheckFrameCount = Time.frameCount;
					}
				}
				return ManagerBehaviour<T>._instance;
			}
			protected set
			{
				ManagerBehaviour<T>._instance = value;
			}
		}

		public virtual void OnEnable()
		{
			ManagerBehaviour<T>._instance = (T)((object)this);
		}

		public virtual void OnDisable()
		{
			if (ManagerBehaviour<T>._instance == this)
			{
				ManagerBehaviour<T>._instance = default(T);
			}
		}

		public virtual void OnDestroy()
		{
			ManagerBehaviour<T>._instance = default(T);
			// With int.MinValue, the next getter check (MinValue < frameCount - 1) passes at once,
			// so the search is not delayed.
			ManagerBehaviour<T>._lastSearchCheckFrameCount = int.MinValue;
		}

		private static T _instance;

		private static int _lastSearchCheckFrameCount = int.MinValue;
	}
}
