/*
 * Registers a model for FactoryProductionProgressProvider; its load step is empty, so the
 * component keeps whatever values it already has.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationComponentModel(componentType = typeof(FactoryProductionProgressProvider))]
public class CCCFactoryProductionProgressProviderModel : ContentCreationComponentModel<FactoryProductionProgressProvider>
{
    protected override void _LoadData(FactoryProductionProgressProvider component)
    {
    }
}
}
