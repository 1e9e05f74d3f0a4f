/*
 * Registers TrainTurnLimitingModule as data-configurable. The empty _LoadData copies nothing onto
 * the component.
 */
using Newtonsoft.Json;
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(TrainTurnLimitingModule))]
    public class CCCTrainTurnLimitingModuleModel : ContentCreationComponentModel<TrainTurnLimitingModule>
    {
        protected override void _LoadData(TrainTurnLimitingModule component)
        {
        }
    }
}
