/*
 * Returns the HelpInfo that describes its object.
 */
namespace ProjectAutomata
{
	public interface IHelpProvider
	{
		HelpInfo GetHelp();
	}
}
