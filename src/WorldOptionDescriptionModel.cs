/*
 * Description model that also keeps the world option it describes.
 */
namespace ProjectAutomata
{
    public class WorldOptionDescriptionModel : OptionDescriptionModel
    {
        public readonly WorldOption option;

        public WorldOptionDescriptionModel(string headline, string description, WorldOption option) : base(headline, description)
        {
            this.option = option;
        }
    }
}
