// Stand-in for the host game: card piles, a card play, pile lookups and transformation records.
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Entities.Cards;

/// <summary>A pile of cards; Cards[0] is the top.</summary>
public class CardPile(PileType type, Player? owner)
{
    public PileType Type { get; } = type;

    public Player? Owner { get; } = owner;

    public List<CardModel> Cards { get; } = [];

    public event Action? CardAddFinished;
    public event Action? CardRemoveFinished;

    public void InvokeCardAddFinished() => CardAddFinished?.Invoke();
    public void InvokeCardRemoveFinished() => CardRemoveFinished?.Invoke();

    internal void Insert(CardModel card, CardPilePosition position, Random.Rng? rng)
    {
        // A hand has no top or bottom: a card added to it goes to its end.
        var index = Type == PileType.Hand ? Cards.Count : position switch
        {
            CardPilePosition.Top => 0,
            CardPilePosition.Random when rng != null => rng.NextInt(Cards.Count + 1),
            _ => Cards.Count,
        };
        Cards.Insert(index, card);
        card.Pile = this;
    }

    internal bool Remove(CardModel card)
    {
        if (!Cards.Remove(card)) return false;
        if (card.Pile == this) card.Pile = null;
        return true;
    }

    public override string ToString() => $"{Type}[{string.Join(", ", Cards)}]";
}

public static class PileTypeExtensions
{
    public static CardPile GetPile(this PileType type, Player player) => player.GetPile(type);
}

/// <summary>One play of a card: the card and its target.</summary>
public class CardPlay(CardModel card, Creature? target, bool isAutoPlay = false)
{
    public CardModel Card { get; } = card;

    public Creature? Target { get; } = target;

    public bool IsAutoPlay { get; } = isAutoPlay;

    /// <summary>The energy paid for the play.</summary>
    public int EnergySpent { get; internal set; }
}

public struct CardPileAddResult
{
    public CardModel cardAdded;
    public bool success;
    public PileType pileType;
}

public class CardTransformation(CardModel original, CardModel replacement)
{
    public CardModel Original { get; } = original;
    public CardModel Replacement { get; } = replacement;
}

public static class UnplayableReasonExtensions
{
    /// <summary>What the player says when a card cannot be played for the reason (the first reason that holds).</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static Localization.LocString GetPlayerDialogueLine(this UnplayableReason reason) =>
        new("combat_messages", reason.HasFlag(UnplayableReason.NotEnoughEnergy) ? "NOT_ENOUGH_ENERGY"
            : reason.HasFlag(UnplayableReason.NotEnoughSecondaryResource) ? "NOT_ENOUGH_RESOURCE"
            : reason.HasFlag(UnplayableReason.NoTarget) ? "NO_TARGET"
            : "CANNOT_PLAY");
}
