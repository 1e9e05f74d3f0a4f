/*
 * Months as single bits, from January = 1 up to December = 0x800, so several months fit in one
 * mask: January | March = 1 | 4 = 5.
 */
namespace ProjectAutomata
{
	public enum Month
	{
		January = 1,
		February = 2,
		March = 4,
		April = 8,
		May = 0x10,
		June = 0x20,
		July = 0x40,
		August = 0x80,
		September = 0x100,
		October = 0x200,
		November = 0x400,
		December = 0x800
	}
}
