using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Marks a game object whose WGBehaviour components make up a world generator.
	/// </summary>
	public class WGComposition : MonoBehaviour
	{
	}
}
