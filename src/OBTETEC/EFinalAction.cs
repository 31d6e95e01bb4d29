/*
 * Final outcome per block of a trigger; the aliases share values, so CollectByPowerup and
 * CreateOnBoard both equal Collect.
 */
namespace OBTETEC
{
    public enum EFinalAction
    {
        None, Nothing, Collect, PopBubbleAndCollect, ExplodeBubbleAndCollect, UnCage, UnCageAndCollect, Active, Move, RemoveCharge,
        CollectByPowerup = Collect, CollectByFallOver = RemoveCharge, CreateOnBoard = Collect
    }
}
