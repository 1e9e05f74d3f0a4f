/*
 * Description panel that also toggles a warning object for difficulty options that affect the
 * score.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class DifficultyOptionDescription : OptionDescription
    {
        public GameObject warning;

        public override void ShowDescription(OptionDescriptionModel model)
        {
            base.ShowDescription(model);

            // A null model leaves the warning as it was.
            if (model == null)
                return;
            var difficultyOptionDescriptionModel = model as DifficultyOptionDescriptionModel;
            if (warning)
                warning.SetActive(difficultyOptionDescriptionModel?.scoreWarning ?? false);
        }

        public override void SetDescriptionVisibility(bool visible)
        {
            base.SetDescriptionVisibility(visible);
            // Showing the panel turns the warning on regardless of scoreWarning.
            if (warning)
                warning.SetActive(visible);
        }
    }
}
