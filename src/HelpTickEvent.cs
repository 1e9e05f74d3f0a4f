namespace ProjectAutomata
{
	/// <summary>
	/// Sent by HelpManager at each of its ticks, for the conditions that wait on time.
	/// </summary>
	public struct HelpTickEvent
	{
	}
}
