/*
 * Keeps a saved dead flag that Kill sets and Resurrect clears; subclasses can extend Kill.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class GenericKillable : MonoBehaviour, IKillable
	{
		[SavegameSerialized] protected bool _isDead;

		public bool isDead => _isDead;
	
		public virtual void Kill()
		{
			this._isDead = true;
		}
	
		public void Resurrect()
		{
			this._isDead = false;
		}
	}
}
