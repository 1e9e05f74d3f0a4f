/*
 * Speed override in try form: given the current speed level, returns whether it overrides it and
 * writes the level to use into the out parameter.
 */
namespace ProjectAutomata
{
	public interface IGameSpeedOverride
	{
		bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel);
	}
}
