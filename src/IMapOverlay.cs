/*
 * Map overlay with an id, display name, toggle button and visibility state, driven through
 * Initialize, Show and Hide.
 */
namespace ProjectAutomata
{
	public interface IMapOverlay
	{
		string id { get; }

		string displayName { get; }

		InputButton toggleButton { get; }

		bool isVisible { get; }

		void Initialize();

		void Show();

		void Hide();
	}
}
