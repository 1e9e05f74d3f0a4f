/*
 * Builds a one-line contract summary from two format strings. An inactive contract fills the offer
 * text with the amount and the issuer's name. An active one fills the progress text with the
 * delivered amount and the target. A malformed format string falls back to the raw template.
 */
using UnityEngine;
using System;

namespace ProjectAutomata
{
    public class MainUIContractUIView : ContractUIView
    {
        public string progressText { get; }
        public string offerText { get; }

        public string progressString
        {
            get
            {
                if (contract == null)
                    return string.Empty;

                try
                {
                    return !contract.active ?
                         string.Format(offerText, amount, contract.issuer.actorName) :
                         string.Format(progressText, contract.delivered, amount);
                }
                catch (FormatException)
                {
                    return !contract.active ? offerText : progressText;
                }
            }
        }

        public MainUIContractUIView(string progressText, string offerText, Contract contract = null) : base(contract)
        {
            this.progressText = progressText;
            this.offerText = offerText;
        }
    }
}
