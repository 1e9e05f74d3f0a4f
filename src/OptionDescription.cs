/*
 * Base view for option descriptions. It shows the given model's headline and description. With no
 * model it falls back to the first registered default. With neither it hides both texts.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
namespace ProjectAutomata
{
    public abstract class OptionDescription : MonoBehaviour
    {
        [Header("UI View")]
        public TMP_Text headline;
        public TMP_Text description;
        /// <summary>
        /// Last model passed in, possibly null; it is shown again whenever the defaults change, so
        /// a null request can switch to or away from a default.
        /// </summary>
        private OptionDescriptionModel currentModel;
        private List<OptionDescriptionModel> defaults = new List<OptionDescriptionModel>();

        public void AddDescriptionDefault(OptionDescriptionModel model)
        {
            this.defaults.Add(model);
            this.ShowDescription(this.currentModel);
        }

        public void RemoveDescriptionDefault(OptionDescriptionModel model)
        {
            this.defaults.Remove(model);
            this.ShowDescription(this.currentModel);
        }

        public virtual void ShowDescription(OptionDescriptionModel model)
        {
            this.currentModel = model;

            // Recurses once with the first default, which is non-null, so the recursion stops;
            // that inner call stores the default as currentModel.
            if (model == null && this.defaults.FirstOrDefault() is var firstDefault &&
                firstDefault != null)
            {
                this.ShowDescription(firstDefault);
            }
            else if (model == null)
            {
                this.SetDescriptionVisibility(false);
            }
            else
            {
                this.SetDescriptionVisibility(true);
                this.headline.text = model.headline;
                this.description.text = model.description;
            }
        }

        public virtual void SetDescriptionVisibility(bool visible)
        {
            headline.gameObject.SetActive(visible);
            description.gameObject.SetActive(visible);
        }
    }
}
