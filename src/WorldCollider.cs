namespace ProjectAutomata
{
	/// <summary>
	/// The terrain's collision part; the region meshes carry the colliders (see WorldVisuals).
	/// </summary>
	public class WorldCollider : WorldComponent
	{
	}
}
