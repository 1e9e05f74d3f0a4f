/*
 * Named query parameter with a string value.
 */
namespace ProjectAutomata
{
	public interface IQueryParameter
	{
		string name { get; }

		string value { get; }
	}
}
