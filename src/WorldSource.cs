namespace ProjectAutomata
{
	public partial class WorldStartupParameters
	{
		/// <summary>
		/// Where the world comes from: generated (WorldSourceGenerate) or loaded (WorldSourceLoad).
		/// </summary>
		public abstract class WorldSource
		{
		}
	}
}
