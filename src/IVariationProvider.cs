/*
 * Returns a variation of T for a seed that defaults to 0 and an optional category; T is covariant.
 */
namespace ProjectAutomata
{
	public interface IVariationProvider<out T>
	{
		T GetVariation(int seed = 0, VariationCategory category = null);
	}
}
