namespace ProjectAutomata
{
	/// <summary>
	/// The outcome of a world generation step; failInfo tells the player why it failed.
	/// </summary>
	public class WGResult
	{
		public readonly bool successful;
		public readonly string failInfo;

		private WGResult(bool successful, string failInfo)
		{
			this.successful = successful;
			this.failInfo = failInfo;
		}

		public static WGResult Success()
		{
			return new WGResult(true, null);
		}

		public static WGResult Fail(string failInfo)
		{
			return new WGResult(false, failInfo);
		}
	}
}
