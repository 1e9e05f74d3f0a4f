/*
 * Description data for a difficulty option, with an added flag that tells the description panel to
 * show its score warning.
 */
namespace ProjectAutomata
{
    public class DifficultyOptionDescriptionModel : OptionDescriptionModel
    {
        public bool scoreWarning;

        public DifficultyOptionDescriptionModel(string headline, string description, bool scoreWarning = false)
            : base(headline, description)
        {
            this.scoreWarning = scoreWarning;
        }
    }
}
