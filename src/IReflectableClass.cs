/*
 * Class that draws its own inspector GUI through OnInspectorGUI.
 */
namespace ProjectAutomata
{
	public interface IReflectableClass
	{
		void OnInspectorGUI();
	}
}
