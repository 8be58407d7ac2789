/*
 * A tarot card that returns up to three random exhausted cards to the draw pile. It then exhausts
 * up to three random cards from the draw pile and removes itself from combat. Both picks use the
 * combat card-selection RNG.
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

public class Fortune : TarotCard
{
    /// <summary>
    /// This one constant sets both the number of cards shown and returned (through CardsVar) and
    /// the number of cards exhausted afterwards.
    /// </summary>
    private const int CARDS_TO_CONSUME = 3;

    public Fortune()
        : base(0, CardType.Skill, CardRarity.Tarot, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Fortune.png");
    public override int MaxUpgradeLevel => 0;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(CARDS_TO_CONSUME)
    ];
    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var exhaustPile = PileType.Exhaust.GetPile(Owner);
        var cardsInExhaust = exhaustPile.Cards.ToList();


        // The number returned is capped by what is available. With only 2 exhausted cards, only 2
        // are moved.
        var toDrawPileCount = Math.Min(DynamicVars.Cards.IntValue, cardsInExhaust.Count);

        for (var i = 0; i < toDrawPileCount; i++)
        {
            var cardToDrawPile = Owner.RunState.Rng.CombatCardSelection.NextItem(cardsInExhaust);
            if (cardToDrawPile != null)
            {
                // Dropping the chosen card from the local list stops the same card from being
                // picked twice.
                cardsInExhaust.Remove(cardToDrawPile);
                await CardPileCmd.Add(cardToDrawPile, PileType.Draw);
            }
        }


        var drawPile = PileType.Draw.GetPile(Owner);
        var cardsInDraw = drawPile.Cards.ToList();

        // The cap is computed once from the draw pile size. For example, if 2 cards came back to a
        // draw pile holding 1, then 3 are exhausted, emptying it.
        var toExhaustCount = Math.Min(CARDS_TO_CONSUME, cardsInDraw.Count);

        for (var i = 0; i < toExhaustCount; i++)
        {
            var rng = Owner.RunState.Rng.CombatCardSelection;
            var pile = PileType.Draw.GetPile(Owner);

            // The live pile is read each pass, so a card exhausted earlier in the loop cannot be
            // chosen again.
            var cardToExhaust = Owner.RunState.Rng.CombatCardSelection.NextItem(pile.Cards);
            if (cardToExhaust != null)
            {
                await CardCmd.Exhaust(choiceContext, cardToExhaust);
            }
        }

        await CardPileCmd.RemoveFromCombat(this);
    }
}
