using UnityEngine;

namespace ProjectAutomata
{
    public static class CopyableSettingsUtil
    {
        /// <summary>
        /// Each ICopyableSettings component of from writes its settings to the component of the
        /// same type on to, where there is one.
        /// </summary>
        public static void CopySettings(GameObject from, GameObject to)
        {
            foreach (ICopyableSettings source in from.GetComponents<ICopyableSettings>())
            {
                Component target = to.GetComponent(source.GetType());
                if (target)
                    source.WriteMySettingsTo(target);
            }
        }
    }
}
