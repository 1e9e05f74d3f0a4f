/*
 * Contract for components that expose their GameObject and active-and-enabled state and receive an
 * externally issued CustomUpdate call.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface ICustomUpdateble
	{
		GameObject gameObject { get; }

		bool isActiveAndEnabled { get; }

		void CustomUpdate();
	}
}
