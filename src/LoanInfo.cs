/*
 * Loan template asset. Loan reads type, title and icon, firstPaymentAfter sets its free months,
 * and actorReceivesMoney decides whether AddLoan pays the amount out.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Loan Info", menuName = "Rise of Industry/Loan Info")]
    public class LoanInfo : ScriptableObject 
    {
        public LoanType type;
        public string title;
        public SVGAsset icon;
        public float amount;
        public float apr;
        public int duration;
        public int firstPaymentAfter;
        public bool actorReceivesMoney = true;
    }
}
