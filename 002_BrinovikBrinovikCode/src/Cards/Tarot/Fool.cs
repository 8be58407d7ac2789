/*
 * A tarot card that shuffles the whole exhaust pile back into the draw pile. It then exhausts the
 * same number of random draw-pile cards, which may include cards that were just returned. It
 * finishes by removing itself from combat.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Tarot;

public class Fool : TarotCard
{
    public Fool()
        : base(0, CardType.Skill, CardRarity.Tarot, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Fool.png");
    public override int MaxUpgradeLevel => 0;

    protected override IEnumerable<DynamicVar> CanonicalVars => Array.Empty<DynamicVar>();
    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var exhaustPile = PileType.Exhaust.GetPile(Owner);
        // Snapshot the exhaust pile, because each Add moves a card out of it during the loop.
        var cardsInExhaust = exhaustPile.Cards.ToList();
        // The count is taken before anything moves. For example, with 4 exhausted cards and 6 in
        // the draw pile, the draw pile grows to 10 and then 4 random cards are exhausted, leaving
        // 6.
        var recoveredCount = cardsInExhaust.Count;

        foreach (var card in cardsInExhaust)
        {
            await CardPileCmd.Add(card, PileType.Draw);
        }

        for (var i = 0; i < recoveredCount; i++)
        {
            // The pile is read again on every pass because each exhaust shrinks it. The loop stops
            // early if it runs out.
            var drawPile = PileType.Draw.GetPile(Owner);
            if (drawPile.Cards.Count == 0)
            {
                break;
            }

            var rng = Owner.RunState.Rng.CombatCardSelection;
            var cardToExhaust = rng.NextItem(drawPile.Cards);

            if (cardToExhaust != null)
            {
                await CardCmd.Exhaust(choiceContext, cardToExhaust);
            }
        }

        await CardPileCmd.RemoveFromCombat(this);
    }
}
