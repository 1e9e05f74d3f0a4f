/*
 * Exposes the visualization GameObject instance.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IVisuals
	{
		GameObject visualizationInstance { get; }
	}
}
