/*
 * Selects how PrepareTerraformingOperation uses the height: OFFSET adds it, FLATTEN sets it.
 */
namespace ProjectAutomata
{
	public enum TerraformingMode
	{
		OFFSET,
		FLATTEN,
	}
}
