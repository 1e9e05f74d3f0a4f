/*
 * Display data and action for one construction bar menu entry, including a locked image and
 * whether to desaturate it.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IConstructionBarMenuEntry
	{
		Sprite image { get; }
		Sprite lockedImage { get; }
		bool desaturateLockedImage { get; }
		string name { get; }
		string description { get; }
		string cost { get; }
		bool isActive { get; }
		bool isLocked { get; }
		void Invoke();
	}
}
