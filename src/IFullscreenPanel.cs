/*
 * Panel that reports whether it may be opened right now.
 */
namespace ProjectAutomata
{
	public interface IFullscreenPanel
	{
		bool CanOpen();
	}
}
