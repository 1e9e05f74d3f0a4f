namespace ProjectAutomata.Events
{
	/// <summary>
	/// Sent by the developer console after a command has run.
	/// </summary>
	public struct ConsoleCommandExecuteEvent
	{
	}
}
