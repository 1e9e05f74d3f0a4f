/*
 * Runs per-frame callbacks for registered objects in Update and LateUpdate, grouped by the runtime
 * type of each object. The two Register overloads add each object at most once, using a hash set
 * to reject duplicates. Entries that are destroyed or inactive are dropped from both the set and
 * their list during the next pass. After that they must be registered again to receive updates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class CustomUpdateManager : ManagerBehaviour<CustomUpdateManager>
	{
		private Dictionary<Type, List<ICustomLateUpdatable>> _lateUpdatables = new Dictionary<Type, List<ICustomLateUpdatable>>();

		private HashSet<ICustomLateUpdatable> _lateUpdatableLookup = new HashSet<ICustomLateUpdatable>();

		private Dictionary<Type, List<ICustomUpdateble>> _updatables = new Dictionary<Type, List<ICustomUpdateble>>();

		private HashSet<ICustomUpdateble> _updatableLookup = new HashSet<ICustomUpdateble>();

		private void Awake()
		{
			// A second manager destroys its own GameObject, so only the first instance survives
			// across scene loads.
			if ((bool)instance && instance != this)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
			else
			{
				UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
			}
		}

		public void Register(ICustomUpdateble updatable)
		{
			if (_updatableLookup.Add(updatable))
			{
				_updatables.GetSafe(updatable.GetType()).Add(updatable);
			}
		}

		public void Register(ICustomLateUpdatable updatable)
		{
			if (_lateUpdatableLookup.Add(updatable))
			{
				_lateUpdatables.GetSafe(updatable.GetType()).Add(updatable);
			}
		}

		private void Update()
		{
			List<Type> types = ListPool<Type>.Get();
			// Copying the keys first lets a callback register an object of a new type without
			// changing the dictionary while it is being enumerated.
			foreach (Type key in _updatables.Keys)
			{
				types.Add(key);
			}
			foreach (Type type in types)
			{
				List<ICustomUpdateble> updatables = _updatables[type];
				// Count is read on every iteration, so objects added to an existing type's list
				// during this loop are also updated this frame.
				for (int i = 0; i < updatables.Count; i++)
				{
					ICustomUpdateble customUpdateble = updatables[i];
					try
					{
						// Casting to UnityEngine.Object makes the check use Unity's equality,
						// which also reports destroyed objects as null.
						bool isNull = (UnityEngine.Object)(object)customUpdateble == null;
						if (!isNull && customUpdateble.isActiveAndEnabled)
						{
							customUpdateble.CustomUpdate();
							continue;
						}
						_updatableLookup.Remove(customUpdateble);
						// Decrementing i makes the loop look at the same index again after the
						// removal.
						updatables.RemoveAtUnsorted(i--);
					}
					catch (Exception exception)
					{
						// An exception in one callback is logged and the loop moves on, so it does
						// not stop the other objects from updating.
						Debug.LogException(exception);
					}
				}
			}
			ListPool<Type>.Return(types);
		}

		private void LateUpdate()
		{
			List<Type> types = ListPool<Type>.Get();
			foreach (Type key in _lateUpdatables.Keys)
			{
				types.Add(key);
			}
			foreach (Type type in types)
			{
				List<ICustomLateUpdatable> lateUpdatables = _lateUpdatables[type];
				for (int i = 0; i < lateUpdatables.Count; i++)
				{
					ICustomLateUpdatable customLateUpdatable = lateUpdatables[i];
					try
					{
						bool isNull = (UnityEngine.Object)(object)customLateUpdatable == null;
						if (!isNull && customLateUpdatable.isActiveAndEnabled)
						{
							customLateUpdatable.CustomLateUpdate();
							continue;
						}
						_lateUpdatableLookup.Remove(customLateUpdatable);
						lateUpdatables.RemoveAtUnsorted(i--);
					}
					catch (Exception exception)
					{
						Debug.LogException(exception);
					}
				}
			}
			ListPool<Type>.Return(types);
		}
	}
}
