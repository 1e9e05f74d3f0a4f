/*
 * Configures a SettlementContractManager from content data. Five contract lifecycle names
 * (offered, accepted, rejected, completed, failed) become AudioEvent assets through ResolveAsset.
 * The contract generator and icon prefab are resolved through ResolveGameDataAsset instead. The
 * two RangedInt month delays, for regular and home contracts, are copied unchanged.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(SettlementContractManager))]
    [CCMValidationSupressMissingFields("OnContractOffered")]
    public class CCCSettlementContractManagerModel : ContentCreationComponentModel<SettlementContractManager>
    {
        public string       contractOfferedEvent;
        public string       contractAcceptedEvent;
        public string       contractRejectedEvent;
        public string       contractCompletedEvent;
        public string       contractFailedEvent;
        public RangedInt    regularContractDelayMonths;
        public RangedInt    homeContractDelayMonths;
        public string       contractGenerator;
        public string       iconPrefab;

        protected override void _LoadData(SettlementContractManager component)
        {
            // Each audio event is resolved independently from its own name string, so any of the
            // five can be configured separately.
            component.contractOfferedEvent = ContentCreationUtil.ResolveAsset<AudioEvent>(contractOfferedEvent);
            component.contractAcceptedEvent = ContentCreationUtil.ResolveAsset<AudioEvent>(contractAcceptedEvent);
            component.contractRejectedEvent = ContentCreationUtil.ResolveAsset<AudioEvent>(contractRejectedEvent);
            component.contractCompletedEvent = ContentCreationUtil.ResolveAsset<AudioEvent>(contractCompletedEvent);
            component.contractFailedEvent = ContentCreationUtil.ResolveAsset<AudioEvent>(contractFailedEvent);
            // The delay ranges are copied as whole values, with no conversion from months.
            component.regularContractDelayMonths = regularContractDelayMonths;
            component.homeContractDelayMonths = homeContractDelayMonths;
            // Unlike the audio events, the generator and icon come from game data lookups.
            component.contractGenerator  = ContentCreationUtil.ResolveGameDataAsset<ContractGenerator>(contractGenerator);
            component.iconPrefab         = ContentCreationUtil.ResolveGameDataAsset<SettlementActionIcon>(iconPrefab);
        }
    }
}
