/*
 * Maps hits on a card deck to final actions, with a separate path for neighbouring matches. A
 * match hit checks each normal match position against the four cells the deck spans and calls
 * TryRemove for every position that touches one of them. A power-up hit calls TryRemove once. On
 * either path the last TryRemove result chooses CollectByPowerup or CollectByFallOver.
 */
namespace OBTETEC
{

    public class CardDeckHandler : BlockHandler
    {

        public CardDeckHandler()
            : base()
        {
        }

        public override bool TryTrigger(Block _Target, TriggerContext _Context, System.Collections.Generic.Dictionary<Block, EFinalAction> _OutFinalActions)
        {

            switch (_Context.Context)
            {

                case ETriggerContext.MatchNear:
                    if (_Target.IsUnderCageEffect())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }

                    CardDeck c = _Target as CardDeck;

                    bool IsSucceed = false;

                    // A deck that already has an action in this dictionary is skipped, so several
                    // MatchNear triggers in one pass do not call TryRemove on it again.
                    if (!_OutFinalActions.ContainsKey(_Target))
                    {
                        // The four tests cover the deck's own cell, the cell one column on, the
                        // cell one row on, and the cell one column and one row on. A match
                        // touching any of them counts once. When several matches touch the deck,
                        // TryRemove runs for each and IsSucceed keeps only the last result; for
                        // example, two adjacent matches mean two TryRemove calls.
                        foreach (var normalMatch in _Context.NormalMatchesPosition.ToArray())
                        {
                            if (normalMatch.IsNeighbourSpace(_Target.Space.Column, _Target.Space.Row))
                            {
                                IsSucceed = c.TryRemove();
                            }
                            else if (normalMatch.IsNeighbourSpace(_Target.Space.Column + 1, _Target.Space.Row))
                            {
                                IsSucceed = c.TryRemove();
                            }
                            else if (normalMatch.IsNeighbourSpace(_Target.Space.Column, _Target.Space.Row + 1))
                            {
                                IsSucceed = c.TryRemove();
                            }
                            else if (normalMatch.IsNeighbourSpace(_Target.Space.Column + 1, _Target.Space.Row + 1))
                            {
                                IsSucceed = c.TryRemove();
                            }
                        }

                        _OutFinalActions.Add(_Target, IsSucceed ? EFinalAction.CollectByPowerup : EFinalAction.CollectByFallOver);
                    }
                    return true;

                case ETriggerContext.PowerUp:
                case ETriggerContext.Laser:
                case ETriggerContext.Duster:
                case ETriggerContext.Scoop:
                case ETriggerContext.YarnBall:
                case ETriggerContext.DoubleYarnBall:


                    if (_Target.IsUnderCageEffect())
                    {
                        _OutFinalActions.Add(_Target, EFinalAction.UnCage);
                        return true;
                    }

                    CardDeck d = _Target as CardDeck;

                    // A power-up hit always calls TryRemove once and records the outcome, whether
                    // or not the deck already had an action.
                    if (!_OutFinalActions.ContainsKey(_Target))
                    {
                        _OutFinalActions.Add(_Target, d.TryRemove() ? EFinalAction.CollectByPowerup : EFinalAction.CollectByFallOver);
                    }
                    else
                    {
                        _OutFinalActions[_Target] = d.TryRemove() ? EFinalAction.CollectByPowerup : EFinalAction.CollectByFallOver;
                    }
                    return true;
                case ETriggerContext.Transform:
                    _OutFinalActions.Add(_Target, EFinalAction.Collect);
                    return true;
            }

            return false;

        }
    }

}
