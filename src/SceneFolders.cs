using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Named empty objects in the scene that spawned objects are put under, created on first use.
	/// </summary>
	public static class SceneFolders
	{
		private static readonly Dictionary<string, Transform> rootFolders = new Dictionary<string, Transform>();

		/// <summary>
		/// The folder of that name under parent, or at the scene root when parent is null.
		/// </summary>
		public static Transform GetFolder(string name, Transform parent = null)
		{
			Transform folder = null;
			if (parent != null)
				folder = parent.Find(name);
			else
				rootFolders.TryGetValue(name, out folder);
			if (folder == null)
			{
				folder = new GameObject(name).transform;
				folder.SetParent(parent, false);
				if (parent == null)
					rootFolders[name] = folder;
			}
			return folder;
		}
	}
}
