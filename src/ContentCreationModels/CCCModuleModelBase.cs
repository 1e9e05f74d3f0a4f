/*
 * Base loader for Module components; it sets nothing itself and exempts progress and owner fields
 * from validation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[CCMValidationSupressMissingFields("currentProgress", "moduleOwner")]
public class CCCModuleModelBase<T> : ContentCreationComponentModel<T> where T : Module
{
    
    protected override void _LoadData(T component)
    {
    }
}
}
