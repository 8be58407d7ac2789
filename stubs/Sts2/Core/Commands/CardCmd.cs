// Stand-in for the host game: card commands (exhaust, discard, upgrade, transform, auto-play, keywords, previews).
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Commands;

public static class CardCmd
{
    public static async Task Exhaust(PlayerChoiceContext choiceContext, CardModel card, bool causedByEthereal = false,
        bool skipVisuals = false, bool causedByCondition = false)
    {
        if (card.Owner?.PlayerCombatState == null || card.Pile?.Type == PileType.Exhaust) return;
        await CardPileCmd.Move(card, PileType.Exhaust, CardPilePosition.Bottom, null, entersCombat: false);
        await Hook.Each(Hook.ListenersFor(card.Owner), l => l.AfterCardExhausted(choiceContext, card, causedByEthereal));
    }

    public static async Task Discard(PlayerChoiceContext choiceContext, CardModel card)
    {
        if (card.Owner?.PlayerCombatState == null) return;
        await CardPileCmd.Move(card, PileType.Discard, CardPilePosition.Bottom, null, entersCombat: false);
    }

    public static async Task Discard(PlayerChoiceContext choiceContext, IEnumerable<CardModel> cards)
    {
        foreach (var card in cards.ToList()) await Discard(choiceContext, card);
    }

    /// <summary>One upgrade step of each card still under its MaxUpgradeLevel.</summary>
    public static void Upgrade(CardModel card, CardPreviewStyle style = CardPreviewStyle.HorizontalLayout) =>
        card.UpgradeInternal();

    public static void Upgrade(IEnumerable<CardModel> cards, CardPreviewStyle style = CardPreviewStyle.HorizontalLayout)
    {
        foreach (var card in cards.ToList()) card.UpgradeInternal();
    }

    public static void ApplyKeyword(CardModel card, CardKeyword keyword) => card.AddKeyword(keyword);

    public static void RemoveKeyword(CardModel card, CardKeyword keyword) => card.RemoveKeyword(keyword);

    /// <summary>Removes the card's affliction (none are tracked here, so nothing changes).</summary>
    public static void ClearAffliction(CardModel card) { }

    /// <summary>Plays a card wherever it is, without paying its cost, unless a listener vetoes the play.</summary>
    public static async Task AutoPlay(PlayerChoiceContext choiceContext, CardModel card, Creature? target = null,
        AutoPlayType autoPlayType = AutoPlayType.Default, bool skipXCapture = false, bool skipCardPileVisuals = false)
    {
        var combat = card.CombatState;
        if (combat == null || !Hook.ShouldPlay(combat, card, autoPlayType)) return;
        await CombatManager.Instance.ExecutePlay(card, target, autoPlayType, payCosts: false, forceExhaust: false);
    }

    /// <summary>Puts the replacement where the original was (same pile and place) and takes the original out (in a fight, announced as leaving to no pile).</summary>
    public static async Task<IEnumerable<CardPileAddResult>> Transform(IEnumerable<CardTransformation> transformations)
    {
        var results = new List<CardPileAddResult>();
        foreach (var t in transformations.ToList()) results.Add(await TransformOne(t.Original, t.Replacement));
        return results;
    }

    public static Task<IEnumerable<CardPileAddResult>> Transform(CardModel original, CardModel replacement,
        CardPreviewStyle style = CardPreviewStyle.HorizontalLayout) =>
        Transform([new CardTransformation(original, replacement)]);

    public static async Task<CardPileAddResult?> TransformTo<T>(CardModel original,
        CardPreviewStyle style = CardPreviewStyle.HorizontalLayout) where T : CardModel
    {
        if (original.Owner == null) return null;
        var replacement = original.CardScope.CreateCard(ModelDb.Card<T>(), original.Owner);
        var result = await TransformOne(original, replacement);
        return result.success ? result : null;
    }

    private static async Task<CardPileAddResult> TransformOne(CardModel original, CardModel replacement)
    {
        var owner = original.Owner;
        var pile = original.Pile;
        if (owner == null || pile == null) return new CardPileAddResult { cardAdded = replacement, success = false };
        if (!replacement.IsMutable) replacement = replacement.ToMutable();
        replacement.Owner = owner;
        var index = pile.Cards.IndexOf(original);
        pile.Remove(original);
        pile.Cards.Insert(Math.Min(index, pile.Cards.Count), replacement);
        replacement.Pile = pile;
        if (pile.Type != PileType.Deck && owner.Creature.CombatState is { } combat)
        {
            await Hook.Each(Hook.ListenersFor(owner), l => l.AfterCardChangedPiles(original, pile.Type, null));
            await Hook.Each(combat, l => l.AfterCardEnteredCombat(replacement));
        }
        return new CardPileAddResult { cardAdded = replacement, success = true, pileType = pile.Type };
    }

    // Previews only show cards; nothing is drawn here.
    public static void PreviewCardPileAdd(CardPileAddResult result, float duration = 1.2f,
        CardPreviewStyle style = CardPreviewStyle.HorizontalLayout) { }

    public static void PreviewCardPileAdd(CardPileAddResult result, float? showDurationOverride) { }

    public static void PreviewCardPileAdd(IReadOnlyList<CardPileAddResult> results, float duration = 1.2f,
        CardPreviewStyle style = CardPreviewStyle.HorizontalLayout) { }
}
