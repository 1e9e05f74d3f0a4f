/*
 * Base for main-menu popups: in Awake each subclass decides through ShouldDisplayPopup whether its
 * popup object is active, and OnPopupDisplayed runs only when it is shown. The static played-once
 * flag, set through RememberPlayedOnce, has one storage shared by every subclass.
 */
namespace ProjectAutomata 
{
    public abstract class MainMenuPopupController : UnityEngine.MonoBehaviour 
    {
        public UnityEngine.GameObject popup;
        [UnityEngine.Header("Debug")] 
        public bool forcePopup = false;

        protected static bool playedOnce { get; set; }

        public static void RememberPlayedOnce()
        {
            MainMenuPopupController.playedOnce = true;
        }

        protected abstract bool ShouldDisplayPopup();

        protected abstract void OnPopupDisplayed();
        
        protected virtual void Awake() 
        {
            var shouldDisplay = ShouldDisplayPopup();
            popup.SetActive(shouldDisplay);

            if (shouldDisplay)
            {
                OnPopupDisplayed();
            }
        }

        public void ClosePopup() 
        {
            popup.SetActive(false);
        }
    }
}
