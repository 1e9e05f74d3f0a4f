/*
 * Calls Shuffle on the world parameters' settlement name list as a generation step and always
 * reports success.
 */
namespace ProjectAutomata {
    public class WGInitializeNames : WGBehaviour {

        protected override WGResult DoGenerate() {
            
            WorldParameters worldParameters = GameParametersManager.instance.world;
            worldParameters.settlementNames.Shuffle();

            return WGResult.Success();

        }

    }

}
