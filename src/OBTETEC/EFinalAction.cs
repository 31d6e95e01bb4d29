namespace OBTETEC
{
    public enum EFinalAction
    {
        None, Nothing, Collect, PopBubbleAndCollect, ExplodeBubbleAndCollect, UnCage, UnCageAndCollect, Active, Move, RemoveCharge, CreateOnBoard,
        CollectByPowerup = Collect, CollectByFallOver = RemoveCharge
    }
}
