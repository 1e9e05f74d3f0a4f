using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Keeps inactive instances per prefab and hands them out again before instantiating new ones.
	/// An instance returned without a known prefab is destroyed.
	/// </summary>
	public class PrefabPoolInstance : MonoBehaviour
	{
		private readonly Dictionary<GameObject, Stack<GameObject>> _free = new Dictionary<GameObject, Stack<GameObject>>();
		private readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();

		public GameObject RequestInstance(GameObject prefab)
		{
			Stack<GameObject> free = GetFree(prefab);
			while (free.Count > 0)
			{
				GameObject pooled = free.Pop();
				// Pooled instances destroyed with a former parent are skipped.
				if (pooled)
				{
					pooled.SetActive(true);
					return pooled;
				}
			}
			GameObject instance = Instantiate(prefab);
			_prefabOf[instance] = prefab;
			return instance;
		}

		public void ReturnInstance(GameObject instance)
		{
			if (_prefabOf.TryGetValue(instance, out GameObject prefab))
				ReturnInstance(instance, prefab);
			else
				Destroy(instance);
		}

		public void ReturnInstance(GameObject instance, GameObject prefab)
		{
			_prefabOf[instance] = prefab;
			instance.SetActive(false);
			GetFree(prefab).Push(instance);
		}

		public void KeepReserve(int count, GameObject prefab)
		{
			Stack<GameObject> free = GetFree(prefab);
			while (free.Count < count)
			{
				GameObject instance = Instantiate(prefab);
				_prefabOf[instance] = prefab;
				instance.SetActive(false);
				free.Push(instance);
			}
		}

		private Stack<GameObject> GetFree(GameObject prefab)
		{
			if (!_free.TryGetValue(prefab, out Stack<GameObject> free))
				_free[prefab] = free = new Stack<GameObject>();
			return free;
		}
	}
}
