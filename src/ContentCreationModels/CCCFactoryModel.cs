/*
 * Binds the Factory component to the shared recipe-user loading, adding only a validation
 * exemption for its progress field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(Factory))]
[CCMValidationSupressMissingFields("currentProgress")]
public class CCCFactoryModel : CCCRecipeUserModelBase<Factory>
{
    
}
}
