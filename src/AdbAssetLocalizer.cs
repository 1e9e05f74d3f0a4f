/*
 * Accepts any Unity object for generic localization and prefixes its keys with the object's
 * runtime type name and object name.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class AdbAssetLocalizer : GenericLocalizer
    {
        public override bool CanLocalize(object obj)
        {
            return obj is UnityEngine.Object;
        }

        protected override string GetKeyPrefix(object target)
        {
            Object unityTarget = (Object)target;
            return $"{unityTarget.GetType().Name}.{unityTarget.name}";
        }
    }
}
