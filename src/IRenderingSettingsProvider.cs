/*
 * Adjusts a RenderingSettings struct for a target camera; it is passed by ref, so changes reach
 * the caller's copy.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IRenderingSettingsProvider
	{
		void GetRenderingSettings(Camera targetCamera, ref RenderingSettings settings);
	}
}
