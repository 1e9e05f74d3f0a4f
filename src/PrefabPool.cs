using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Scene-wide facade that forwards to a PrefabPoolInstance component added on Awake; calls made
	/// before Awake find the pool still null.
	/// </summary>
	public class PrefabPool : ManagerBehaviour<PrefabPool>
	{
		private PrefabPoolInstance _pool;

		public PrefabPoolInstance pool
		{
			get
			{
				return _pool;
			}
		}

		/// <summary>
		/// Unity's Awake method.
		/// </summary>
		private void Awake()
		{
			// Add a prefab pool.
			_pool = gameObject.AddComponent<PrefabPoolInstance>();
		}

		/// <summary>
		/// Requests a GameObject instance from the pool.
		/// </summary>
		/// <param name="prefab">GameObject to instantiate.</param>
		/// <returns>GameObject instance.</returns>
		public GameObject RequestInstance(GameObject prefab)
		{
			return _pool.RequestInstance(prefab);
		}

		/// <summary>
		/// Returns a GameObject to the pool.
		/// </summary>
		/// <param name="instance">GameObject to return.</param>
		public void ReturnInstance(GameObject instance)
		{
			_pool.ReturnInstance(instance);
		}

		/// <summary>
		/// Returns a GameObject to the pool.
		/// </summary>
		/// <param name="instance">GameObject to return.</param>
		/// <param name="prefab">GameObject prefab to return.</param>
		public void ReturnInstance(GameObject instance, GameObject prefab)
		{
			_pool.ReturnInstance(instance, prefab);
		}

		/// <summary>
		/// Keeps a reserve of instances of a prefab.
		/// </summary>
		/// <param name="count">Number of prefab to keep.</param>
		/// <param name="prefab">Prefab to instantiate.</param>
		public void KeepReserve(int count, GameObject prefab)
		{
			_pool.KeepReserve(count, prefab);
		}
	}
}
