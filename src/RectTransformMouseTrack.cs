/*
 * Moves this object to the pointer position reported by InputManager every frame.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class RectTransformMouseTrack : ManagerBehaviour<RectTransformMouseTrack>
	{
		private void Update()
		{
			base.transform.position = InputManager.pointerPosition;
		}
	}
}
