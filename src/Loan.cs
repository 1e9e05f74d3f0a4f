/*
 * Tracks one loan between a granting actor and its payer: principal, APR, duration in monthly
 * payments, payments made and remaining payment-free months. PayForMonth is driven monthly and
 * reports when the last payment is made, while Repay settles the outstanding share at once; the
 * owning list removes the loan afterwards. Savegames keep the lender as a GUID and the LoanInfo as
 * a prefab identifier, and AfterSavegameLoad turns both back into references.
 */
using SVGImporter;
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class Loan 
    {
        /// <summary>
        /// Leaves every field at its default; properties reading _info need AfterSavegameLoad to
        /// have set it.
        /// </summary>
        public Loan()
        {
        }

        public Loan(IActor grantingActor, LoanInfo info, float amount, float apr, int duration, StaticWorldEventData e) 
        {
            this.grantingActor = grantingActor;
            _info = info;
            _amount = amount;
            _apr = apr;
            _duration = duration;
            _eventData = e;
            // Free months are copied from the template, so the first firstPaymentAfter calls to
            // PayForMonth charge nothing.
            freeMonthsLeft = _info.firstPaymentAfter;
        }

        public IActor grantingActor { get; private set; }

        public LoanType type
        {
            get
            {
                return _info.type;
            }
        }

        public string title
        {
            get
            {
                return _info.title;
            }
        }

        public SVGAsset icon
        {
            get
            {
                return _info.icon;
            }
        }

        public float amount
        {
            get
            {
                return _amount;
            }
        }

        /// <summary>
        /// Principal plus one APR share, not compounded: 1,000,000 at 0.1 gives 1,100,000.
        /// </summary>
        public float amountWithApr 
        {
            get 
            {
                return amount * (1f + apr);
            }
        }

        public StaticWorldEventData eventData
        {
            get 
            {
                return _eventData;
            }
        }

        public float apr
        {
            get
            {
                return _apr;
            }
            set
            {
                _apr = value;
            }
        }

        public int duration
        {
            get
            {
                return _duration;
            }
        }

        public int remainingPayments
        {
            get 
            {
                return duration - _paymentsAmount;
            }
        }

        /// <summary>
        /// Principal scaled by the fraction of payments still due, without APR: with 12 of 36 paid,
        /// 24/36 of 1,200,000 gives 800,000.
        /// </summary>
        public float amountToPay
        {
            get
            {
                return remainingPayments / (float)duration * amount;
            }
        }

        /// <summary>
        /// Returns true only on the payment that brings the count to duration. Free months return
        /// false without touching the count.
        /// </summary>
        public bool PayForMonth(IMoneyAgent sender, MoneyBillCategory billCategory)
        {
            if (freeMonthsLeft > 0)
            {
                freeMonthsLeft--;
                return false;
            }
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(sender, grantingActor.Get<IMoneyAgent>(), this.GetMonthlyPaymentAmount(sender.actor), billCategory, Vector3.zero);
            return (_paymentsAmount = _paymentsAmount + 1) >= duration;
        }

        public bool CanRepay(IMoneyAgent sender)
        {
            return sender.CanPayWithoutGoingNegative(amountToPay);
        }

        /// <summary>
        /// Sends amountToPay and nothing more; the loan stays in its owner's list until the caller
        /// removes it.
        /// </summary>
        public void Repay(IMoneyAgent sender, MoneyBillCategory billCategory)
        {
            if (!CanRepay(sender))
            {
                return;
            }
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(sender, grantingActor.Get<IMoneyAgent>(), amountToPay, billCategory, Vector3.zero);
        }

        public float GetMonthlyPaymentAmount(IActor payingActor)
        {
            return GetMonthlyPaymentAmount(grantingActor, payingActor, amount, apr, duration);
        }
        
        /// <summary>
        /// SettlementLoanViewModel calls this to price an offer before any Loan exists. Only
        /// settlement lenders apply the payer's modifier. With modifier 1, 1,200,000 at 0.1 over 36
        /// months gives 1,320,000 / 36 = 36,666.67.
        /// </summary>
        public static float GetMonthlyPaymentAmount(IActor grantingActor, IActor payingActor, float amount, float apr, int duration) 
        {
            float payerModifier = 1f;
            SettlementBase settlementBase = grantingActor as SettlementBase;
            if (settlementBase != null)
            {
                payerModifier = payingActor.modifiers.GetLoanPaymentModifier(settlementBase);
            }
            return payerModifier * amount * (1f + apr) / duration;
        }
        
        /// <summary>
        /// Must run before writing so the GUID and prefab id match the live references.
        /// </summary>
        public void OnSavegameSerialize()
        {
            _savegameGrantingActor = GuidMapper.instance.GetGUIDForObject(grantingActor);
            _savegameInfo = SavegamePrefabIdentifier.Create(_info);
        }

        public void AfterSavegameLoad()
        {
            grantingActor = GuidMapper.instance.GetObjectByGuid<IActor>(_savegameGrantingActor);
            _info = (LoanInfo)_savegameInfo.GetPrefab();
        }
        
        [SavegameSerialized]
        private Guid _savegameGrantingActor;

        [SavegameSerialized]
        private SavegamePrefabIdentifier _savegameInfo;
        [SavegameSerialized]
        private int _paymentsAmount;
        [SavegameSerialized]
        private float _amount;
        [SavegameSerialized]
        private float _apr;
        [SavegameSerialized]
        private int _duration;
        [SavegameSerialized]
        private int freeMonthsLeft;
        [SavegameSerialized(isGameDataEntity = true)]
        private StaticWorldEventData _eventData;
        /// <summary>
        /// Not saved directly; it is rebuilt from _savegameInfo on load.
        /// </summary>
        private LoanInfo _info;
    }
}
