/*
 * Choice of mesh generation backend; CPU is the only member.
 */
namespace ProjectAutomata
{
	public enum MeshGenerationCore
	{
		CPU
	}
}
