/*
 * Exposes two flags that tell whether the running build, as reported by GameVersion, is of the
 * STEAM or the GOG build type.
 */
namespace ProjectAutomata
{
    public class MainMenuBuildInfo : UnityEngine.MonoBehaviour 
    {
        public bool steamBuild 
        {
            get 
            {
                return GameVersion.Get().buildType == GameVersion.BuildType.STEAM;
            }
        }

        public bool gogBuild
        {
            get
            {
                return GameVersion.Get().buildType == GameVersion.BuildType.GOG;
            }
        }
    }
}
