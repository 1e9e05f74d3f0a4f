namespace ProjectAutomata
{
	/// <summary>
	/// One step of world loading: the text to show and the progress from 0 to 1.
	/// </summary>
	public class WorldLoadState
	{
		public readonly string stateText;
		public readonly float percentage;

		public WorldLoadState(string stateText, float percentage)
		{
			this.stateText = stateText;
			this.percentage = percentage;
		}
	}
}
