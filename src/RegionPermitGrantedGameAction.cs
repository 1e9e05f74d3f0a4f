/*
 * Two action records: one keeps the region whose permit was granted in a private field, and the
 * other exposes a built resource node read-only.
 */
namespace ProjectAutomata
{
    public class RegionPermitGrantedGameAction
    {
        private Region _region;

        public RegionPermitGrantedGameAction(Region region)
        {
            _region = region;
        }
    }

    public class ResourceBuiltGameAction
    {
        public ResourceBuiltGameAction(ResourceNode resource)
        {
            this.resource = resource;
        }

        public ResourceNode resource { get; }
    }
}
