namespace OBTETEC
{
    public enum EFinalAction
    {
        None, Nothing, Collect, CollectByPowerup, CollectByFallOver, PopBubbleAndCollect, ExplodeBubbleAndCollect, UnCage, UnCageAndCollect, Active, Move, RemoveCharge, CreateOnBoard
    }
}
