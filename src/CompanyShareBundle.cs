/*
 * Holds one block of a company's shares and records who owns it. A new bundle starts out owned by
 * its issuing company. Price and purchase are both handed to that company's CompanySharesAgent, so
 * the bundle stores no price of its own.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class CompanyShareBundle
    {
        [SavegameSerialized] private float _size;
        [SavegameSerialized] private IActor _company;
        [SavegameSerialized] private IActor _owner;
        
        public CompanyShareBundle() {}

        public CompanyShareBundle(float size, IActor company)
        {
            this._size = size;
            this._company = _owner = company;
        }

        public float size => _size;
        
        public IActor company => _company;
        
        public IActor owner
        {
            get => _owner;
            set => _owner = value;
        }

        public int GetPrice()
        {
            return _company.Get<CompanySharesAgent>().GetBundlePrice(this);
        }

        public void Purchase(IActor purchases)
        {
            _company.Get<CompanySharesAgent>().PurchaseBundle(purchases, this);
        }
    }
}
