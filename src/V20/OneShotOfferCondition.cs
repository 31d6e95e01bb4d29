/*
 * Offer condition that holds until the purchase under UniquePurchaseKey is made.
 */
namespace V20
{
    public class OneShotOfferCondition : Condition
    {
        public string UniquePurchaseKey;

        public override bool Check()
        {
            return !GameData.HasMadeUniquePurchase(UniquePurchaseKey);
        }
    }
}
