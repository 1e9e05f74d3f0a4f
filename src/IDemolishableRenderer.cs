/*
 * Highlight hooks for a demolishable: turn the highlight on, turn it off, and refresh its
 * renderer.
 */
namespace ProjectAutomata
{
	public interface IDemolishableRenderer
	{
		void OnEnableHighlight();

		void OnDisableHighlight();

		void UpdateHighlightRenderer();
	}
}
