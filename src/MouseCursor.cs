/*
 * Lazily loads one cursor asset from Resources, caches it in a static field, and returns its
 * texture through Get.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Mouse Cursor")]
	public class MouseCursor : ScriptableObject
	{
		private const string DEFAULT_ASSET_NAME = "Mouse Cursor";
		private static MouseCursor _instance;

		public Texture2D windowsIcon;
		public Texture2D linuxIcon;
		public Texture2D macOsIcon;
		
		public static Texture2D Get() =>
			GetInstance()?.GetCursor();

		private static MouseCursor GetInstance()
		{
			if (!_instance)
			{
				_instance = Resources.Load<MouseCursor>(DEFAULT_ASSET_NAME);
				if (!_instance)
				{
					Debug.LogWarning($"Asset '{DEFAULT_ASSET_NAME}' not found!");
					// Caching an empty instance stops repeated load attempts and warnings, but its
					// icon fields stay null, so Get returns null.
					_instance = CreateInstance<MouseCursor>();
				}
			}

			return _instance;
		}

		public Texture2D GetCursor()
		{
			return windowsIcon;
		}
	}
}
