/*
 * Carries a game option's headline and description plus two flags, both off unless passed, that
 * drive the game option view's performance and scale warnings.
 */
namespace ProjectAutomata
{
    public class GameOptionDescriptionModel : OptionDescriptionModel
    {
        public bool performanceWarning;
        public bool scaleWarning;

        public GameOptionDescriptionModel(
            string headline,
            string description,
            bool performanceWarning = false,
            bool scaleWarning = false) : base(headline, description)
        {
            this.performanceWarning = performanceWarning;
            this.scaleWarning = scaleWarning;
        }
    }
}
