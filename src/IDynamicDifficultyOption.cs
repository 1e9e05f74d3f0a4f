/*
 * A difficulty option whose setup is a single parameterless Initialize call.
 */
namespace ProjectAutomata
{
	public interface IDynamicDifficultyOption
	{
		void Initialize();
	}
}
