/*
 * Supplies a heightmap as a Texture2D.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IWGHeightmapProvider
	{
		Texture2D heightmap { get; }
	}
}
