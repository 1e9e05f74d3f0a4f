/*
 * Resolves three names from JSON as game-data assets, a Formula, a MoneyBillCategory and an
 * AnalysisItemDefinition, and assigns them to a DefaultTransportRequestPaymentHandlerBehaviour.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProjectAutomata.ContentCreationModels
{
[ContentCreationModel(entityType = typeof(DefaultTransportRequestPaymentHandlerBehaviour))]
public class CCCDefaultPaymentHandlerModel : ContentCreationComponentModel<DefaultTransportRequestPaymentHandlerBehaviour>
{
    public string formula;
    public string billCategory;
    public string analysisItem;
    /// <summary>
    /// Each lookup uses only its own name, so the three assignments can run in any order.
    /// </summary>
    protected override void _LoadData(DefaultTransportRequestPaymentHandlerBehaviour component)
    {
        component.formula = ContentCreationUtil.ResolveGameDataAsset<Formula>(formula);
        component.billCategory = ContentCreationUtil.ResolveGameDataAsset<MoneyBillCategory>(billCategory);
        component.analysisItem = ContentCreationUtil.ResolveGameDataAsset<AnalysisItemDefinition>(analysisItem);
    }
}
}
