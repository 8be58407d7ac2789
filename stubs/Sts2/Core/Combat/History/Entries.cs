// Stand-in for the host game: entries of a fight's history (card plays started and finished).
using MegaCrit.Sts2.Core.Entities.Cards;

namespace MegaCrit.Sts2.Core.Combat.History.Entries;

public abstract class CombatHistoryEntry(int roundNumber, CombatSide side)
{
    public int RoundNumber { get; } = roundNumber;
    public CombatSide Side { get; } = side;

    public bool HappenedThisTurn(CombatState combatState) =>
        combatState.RoundNumber == RoundNumber && combatState.CurrentSide == Side;
}

public class CardPlayStartedEntry(CardPlay cardPlay, int roundNumber, CombatSide side) : CombatHistoryEntry(roundNumber, side)
{
    public CardPlay CardPlay { get; } = cardPlay;
}

public class CardPlayFinishedEntry(CardPlay cardPlay, int roundNumber, CombatSide side) : CombatHistoryEntry(roundNumber, side)
{
    public CardPlay CardPlay { get; } = cardPlay;
}
