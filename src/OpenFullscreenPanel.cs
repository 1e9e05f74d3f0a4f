/*
 * Forwards a panel id to the manager, replacing any open panel.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class OpenFullscreenPanel : MonoBehaviour
    {
        public void Open(string id)
        {
            FullscreenPanelManager.instance.OpenPanel(id);
        }
    }
}
