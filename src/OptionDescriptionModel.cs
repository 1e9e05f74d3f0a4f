/*
 * Abstract headline and description pair that option description views display; subclasses add
 * option-specific data.
 */
namespace ProjectAutomata
{
    public abstract class OptionDescriptionModel
    {
        public string headline;
        public string description;

        public OptionDescriptionModel(string headline, string description)
        {
            this.headline = headline;
            this.description = description;
        }
    }
}
