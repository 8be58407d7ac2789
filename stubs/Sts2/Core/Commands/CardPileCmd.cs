// Stand-in for the host game: moving cards between piles, drawing, generating cards into a fight, deck changes.
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Commands;

public static class CardPileCmd
{
    /// <summary>Moves a card (owned by a player) to one of its owner's piles.</summary>
    public static async Task<CardPileAddResult> Add(CardModel card, PileType pileType,
        CardPilePosition position = CardPilePosition.Bottom, AbstractModel? source = null, bool skipVisuals = false)
    {
        var owner = card.Owner ?? throw new InvalidOperationException($"{card} has no owner.");
        if (pileType == PileType.Deck)
        {
            foreach (var listener in Hook.ListenersFor(owner))
            {
                if (listener.TryModifyCardBeingAddedToDeck(card, out var replacement) && replacement != null)
                {
                    replacement.Owner ??= owner;
                    card = replacement;
                }
            }
        }
        return await Move(card, pileType, position, source, entersCombat: false);
    }

    public static async Task<CardPileAddResult> Add(IEnumerable<CardModel> cards, PileType pileType,
        CardPilePosition position = CardPilePosition.Bottom, AbstractModel? source = null, bool skipVisuals = false)
    {
        var result = new CardPileAddResult();
        foreach (var card in cards.ToList()) result = await Add(card, pileType, position, source, skipVisuals);
        return result;
    }

    /// <summary>Moves a card; a card new to the fight also raises AfterCardEnteredCombat.</summary>
    internal static async Task<CardPileAddResult> Move(CardModel card, PileType pileType, CardPilePosition position,
        AbstractModel? source, bool entersCombat)
    {
        var owner = card.Owner ?? throw new InvalidOperationException($"{card} has no owner.");
        var oldPile = card.Pile;
        var oldType = oldPile?.Type ?? PileType.None;
        var target = owner.GetPile(pileType);
        if (pileType == PileType.Hand && oldPile != target &&
            target.Cards.Count >= owner.PlayerCombatState!.MaxHandSize)
        {
            target = owner.PlayerCombatState.DiscardPile;
        }
        oldPile?.Remove(card);
        target.Insert(card, position, owner.RunState.Rng.Shuffle);
        var combat = owner.Creature.CombatState;
        if (combat != null && entersCombat) await Hook.Each(combat, l => l.AfterCardEnteredCombat(card));
        if (oldPile != target && (oldPile != null || pileType == PileType.Deck))
            await Hook.Each(Hook.ListenersFor(owner), l => l.AfterCardChangedPiles(card, oldType, source));
        return new CardPileAddResult { cardAdded = card, success = true, pileType = target.Type };
    }

    /// <summary>Puts a card made during a fight into one of the owner's combat piles.</summary>
    public static Task<CardPileAddResult> AddGeneratedCardToCombat(CardModel card, PileType pileType, Player owner,
        CardPilePosition position = CardPilePosition.Bottom)
    {
        card.Owner ??= owner;
        return Move(card, pileType, position, null, entersCombat: true);
    }

    public static async Task<CardPileAddResult> AddGeneratedCardToCombat(IEnumerable<CardModel> cards, PileType pileType,
        Player owner, CardPilePosition position = CardPilePosition.Bottom)
    {
        var result = new CardPileAddResult();
        foreach (var card in cards.ToList()) result = await AddGeneratedCardToCombat(card, pileType, owner, position);
        return result;
    }

    public static async Task<IReadOnlyList<CardPileAddResult>> AddGeneratedCardsToCombat(IEnumerable<CardModel> cards,
        PileType pileType, Player owner, CardPilePosition position = CardPilePosition.Bottom)
    {
        var results = new List<CardPileAddResult>();
        foreach (var card in cards.ToList()) results.Add(await AddGeneratedCardToCombat(card, pileType, owner, position));
        return results;
    }

    /// <summary>Makes count new cards of T for the player of each given creature, into that player's pile.</summary>
    public static async Task AddToCombatAndPreview<T>(IEnumerable<Creature> creatures, PileType pileType, int count,
        Player? player = null, CardPilePosition position = CardPilePosition.Bottom) where T : CardModel
    {
        foreach (var creature in creatures.ToList())
        {
            var owner = creature.Player ?? player;
            if (owner?.Creature.CombatState is not { } combat) continue;
            for (var i = 0; i < count; i++)
                await AddGeneratedCardToCombat(combat.CreateCard<T>(owner), pileType, owner, position);
        }
    }

    /// <summary>Takes cards out of the fight entirely (they go to no pile).</summary>
    public static async Task RemoveFromCombat(CardModel card, bool fromHandInAllCases = false)
    {
        var oldPile = card.Pile;
        if (oldPile == null || card.Owner == null) return;
        oldPile.Remove(card);
        await Hook.Each(Hook.ListenersFor(card.Owner), l => l.AfterCardChangedPiles(card, oldPile.Type, null));
    }

    public static async Task RemoveFromCombat(IEnumerable<CardModel> cards)
    {
        foreach (var card in cards.ToList()) await RemoveFromCombat(card);
    }

    /// <summary>Removes a card from its owner's deck.</summary>
    public static async Task RemoveFromDeck(CardModel card, bool showPreview = true)
    {
        if (card.Owner == null || !card.Owner.Deck.Remove(card)) return;
        card.Owner.Deck.InvokeCardRemoveFinished();
        await Hook.Each(Hook.ListenersFor(card.Owner), l => l.AfterCardChangedPiles(card, PileType.Deck, null));
    }

    public static async Task RemoveFromDeck(IEnumerable<CardModel> cards, bool showPreview = true)
    {
        foreach (var card in cards.ToList()) await RemoveFromDeck(card, showPreview);
    }

    /// <summary>Adds a new card of T to the player's deck.</summary>
    public static async Task AddCurseToDeck<T>(Player player) where T : CardModel
    {
        var card = player.RunState.CreateCard<T>(player);
        await Add(card, PileType.Deck);
        player.Deck.InvokeCardAddFinished();
    }

    /// <summary>Draws cards from the top of the draw pile, shuffling the discard pile in when it runs out.</summary>
    public static async Task<IEnumerable<CardModel>> Draw(PlayerChoiceContext choiceContext, decimal count, Player player,
        bool fromHandDraw = false)
    {
        var drawn = new List<CardModel>();
        var state = player.PlayerCombatState;
        if (state == null) return drawn;
        for (var i = 0; i < (int)count; i++)
        {
            if (state.Hand.Cards.Count >= state.MaxHandSize) break;
            if (state.DrawPile.Cards.Count == 0)
            {
                if (state.DiscardPile.Cards.Count == 0) break;
                await Shuffle(choiceContext, player);
            }
            var card = state.DrawPile.Cards[0];
            await Move(card, PileType.Hand, CardPilePosition.Bottom, null, entersCombat: false);
            drawn.Add(card);
            await Hook.Each(Hook.ListenersFor(player), l => l.AfterCardDrawn(choiceContext, card, fromHandDraw));
        }
        return drawn;
    }

    /// <summary>Shuffles the discard pile into the draw pile.</summary>
    public static async Task Shuffle(PlayerChoiceContext choiceContext, Player player)
    {
        var state = player.PlayerCombatState;
        if (state == null) return;
        var cards = state.DiscardPile.Cards.ToList();
        foreach (var card in cards)
        {
            state.DiscardPile.Remove(card);
            state.DrawPile.Insert(card, CardPilePosition.Bottom, null);
        }
        var shuffled = player.RunState.Rng.Shuffle.Shuffle(state.DrawPile.Cards.ToList());
        state.DrawPile.Cards.Clear();
        state.DrawPile.Cards.AddRange(shuffled);
        foreach (var card in cards)
            await Hook.Each(Hook.ListenersFor(player), l => l.AfterCardChangedPiles(card, PileType.Discard, null));
    }

    /// <summary>Plays count cards from the draw pile (top, or the given position) without paying for them.</summary>
    public static async Task AutoPlayFromDrawPile(PlayerChoiceContext choiceContext, Player player, int count,
        CardPilePosition position = CardPilePosition.Top, bool forceExhaust = false)
    {
        for (var i = 0; i < count; i++)
        {
            var draw = player.PlayerCombatState?.DrawPile;
            if (draw == null || draw.Cards.Count == 0) return;
            var card = position switch
            {
                CardPilePosition.Bottom => draw.Cards[^1],
                CardPilePosition.Random => player.RunState.Rng.CombatCardSelection.NextItem(draw.Cards),
                _ => draw.Cards[0],
            };
            await CombatManager.Instance.ExecutePlay(card, null, AutoPlayType.Default, payCosts: false, forceExhaust);
        }
    }
}
