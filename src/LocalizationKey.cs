using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Attach next to a localized component to pin the key used for that target instead of a
	/// generated one.
	/// </summary>
	public class LocalizationKey : MonoBehaviour
	{
        /************************************** Public members *************************************/

        // The target of the game object.
        public Object target;

        // The key to the target.
        public string key;
	}
}
