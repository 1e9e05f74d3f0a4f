/*
 * Copies a loan's type, title, amount, rate, duration and first payment timing onto its LoanInfo
 * asset, and resolves its SVG icon by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(LoanInfo))]

    public class CCLoanInfoModel : CCSingleSOModel<LoanInfo>
    {

        [JsonConverter(typeof(StringEnumConverter))]
        public LoanType type;

        /// <summary>
        /// JSON uses displayName and svgIcon, while validation checks them under the asset's field
        /// names, title and icon, which LoadData fills.
        /// </summary>
        [CCMValidationFieldAlias("title")]
        public string displayName;

        [CCMValidationFieldAlias("icon")]
        public string svgIcon;

        public float amount;

        public float apr;

        public int duration;

        public int firstPaymentAfter;

        
        public override void LoadData()
        {
            obj.type = type;
            obj.title = displayName;
            obj.icon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon);
            obj.amount = amount;
            obj.apr = apr;
            obj.duration = duration;
            obj.firstPaymentAfter = firstPaymentAfter;
        }
    }
}
