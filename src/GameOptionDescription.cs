/*
 * Shows a game option's headline and description through the base view and adds two warnings. The
 * performance warning follows the model's flag whenever a description is shown. The scale warning
 * is re-checked every frame from the model's flag and the scroll bar's active state.
 */
using TMPro;
using UnityEngine;
namespace ProjectAutomata
{
    public class GameOptionDescription : OptionDescription
    {
        public GameObject performanceWarning;
        public GameObject scaleWarning;
        public GameObject scrollBar;
        private GameOptionDescriptionModel _model;

        public override void ShowDescription(OptionDescriptionModel model)
        {
            base.ShowDescription(model);
            // With a null model the base may already have re-entered this override with a default,
            // so that call set _model; with no default, _model keeps its old value.
            if (model == null)
                return;
            _model = (GameOptionDescriptionModel) model;
            performanceWarning.SetActive(_model.performanceWarning);
        }

        private void Update()
        {
            if (this.scaleWarning == null || _model == null)
                return;
            this.scaleWarning.SetActive(this.scrollBar.activeSelf && _model.scaleWarning);
        }

        public override void SetDescriptionVisibility(bool visible)
        {
            base.SetDescriptionVisibility(visible);
            performanceWarning.SetActive(visible);
        }
    }
}
