using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// A part of the world that sits on the World's game object; World calls OnPrepareWorld once
	/// the size is known and OnTileUpdate for each changed tile.
	/// </summary>
	public abstract class WorldComponent : MonoBehaviour
	{
		private LazyComponentRef<World> _world;
		public World world => _world.Get(this);

		public virtual void OnPrepareWorld()
		{
		}

		public virtual void OnTileUpdate(int tile, WorldUpdateMask updateMask)
		{
		}
	}
}
