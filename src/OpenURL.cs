/*
 * Button handlers: OnOpenSendMail starts the system's mailto handler for the configured address,
 * and OnOpenURL opens the configured URL in the Steam overlay browser.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class OpenSendMail : MonoBehaviour
    {
        public string mail;

        public void OnOpenSendMail()
        {
            System.Diagnostics.Process.Start("mailto:" + mail);
        }
    }

    public class OpenURL : MonoBehaviour
    {
        public string url;

        public void OnOpenURL()
        {
            SteamFriends.ActivateGameOverlayToWebPage(url);
        }
    }
}
