/*
 * Copies a formula string unchanged onto its Formula asset; no parsing happens here.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(Formula))]

    public class CCFormulaModel : CCSingleSOModel<Formula>
    {
        public string formula;

        public override void LoadData()
        {
            obj.formula = formula;
        }
    }
}
