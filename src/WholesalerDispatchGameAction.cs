/*
 * Records a dispatch from a wholesaler together with its amount, which defaults to 1 when the
 * constructor is not given one.
 */
namespace ProjectAutomata
{
    public class WholesalerDispatchGameAction
    {
        public WholesalerDispatchGameAction()
        {
        }
        
        public WholesalerDispatchGameAction(Wholesaler wholesaler, int amount = 1)
        {
            this.wholesaler = wholesaler;
            this.amount = amount;
        }
        
        public Wholesaler wholesaler { get; set; }
        public int amount { get; set; }
    }
}
