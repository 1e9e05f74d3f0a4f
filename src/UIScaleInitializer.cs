/*
 * Applies a preset UI scale when the screen resolution differs from the last one recorded in
 * PlayerPrefs. A resolution that matches an entry's width and height sets GameOptions.uiScale. A
 * resolution with no matching entry leaves the scale alone but is still recorded.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectAutomata
{
	public class UIScaleInitializer : MonoBehaviour
	{
		private const string SCREEN_WIDTH_KEY = "UIScaleInit_Width";
		private const string SCREEN_HEIGHT_KEY = "UIScaleInit_Height";

		[Serializable]
		public class Entry
		{
			public int width;
			public int height;
			public float scale;
		}

		public Entry[] resolutions;

		public void UpdateUiScale()
		{
			var prevWidth = PlayerPrefs.GetInt(SCREEN_WIDTH_KEY, 0);
			var prevHeight = PlayerPrefs.GetInt(SCREEN_HEIGHT_KEY, 0);
			
			// An unchanged resolution returns here, so a scale the player set by hand is not
			// overwritten.
			if (prevWidth == GameOptions.screenResolutionWidth && prevHeight == GameOptions.screenResolutionHeight)
			{
				return;
			}

			PlayerPrefs.SetInt(SCREEN_WIDTH_KEY, GameOptions.screenResolutionWidth);
			PlayerPrefs.SetInt(SCREEN_HEIGHT_KEY, GameOptions.screenResolutionHeight);
			
			// There is no break, so if several entries match, the last one wins.
			foreach (var entry in resolutions)
			{
				if (GameOptions.screenResolutionWidth == entry.width && GameOptions.screenResolutionHeight == entry.height)
				{
					Debug.LogFormat("Setting UI scale for resolution {0}x{1} to {2}", GameOptions.screenResolutionWidth, GameOptions.screenResolutionHeight, entry.scale);
					GameOptions.uiScale = entry.scale;
				}
			}
		}
	}
}
