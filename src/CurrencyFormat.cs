/*
 * Currency display style: long, short, or chosen automatically.
 */
namespace ProjectAutomata
{
	public enum CurrencyFormat
	{
		LONG,
		SHORT,
		AUTO
	}
}
