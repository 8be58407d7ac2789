/*
 * A tarot skill that exhausts random cards from the owner's draw pile. When played it exhausts up
 * to three and then leaves combat. At each turn end it spends in hand it exhausts one more, and in
 * that case it stays. Both paths use the combat card-selection random stream and stop quietly when
 * the draw pile is empty.
 */
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Tarot;

public class Death : TarotCard
{
    public Death() : base(0, CardType.Skill, CardRarity.Token, TargetType.Self) { }

    public override string PortraitPath => TarotCard.CardPortrait("Death.png");

    public override int MaxUpgradeLevel => 0;

    public override bool HasTurnEndInHandEffect => true;

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new CardsVar(3)
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        new List<CardKeyword> { BrinovikKeyword.VirtualImage };

    protected override async Task OnPlay(
        PlayerChoiceContext choiceContext,
        CardPlay cardPlay)
    {
        // Exhaust random cards from the draw pile
        for (int i = 0; i < 3; i++)
        {
            // The pile is read again on each pass because every exhaust shrinks it. With two cards
            // left, both are exhausted and the third pass breaks out.
            var drawPile = PileType.Draw.GetPile(Owner);
            if (drawPile.Cards.Count == 0) break;
            var rng = Owner.RunState.Rng.CombatCardSelection;
            var cardToExhaust = rng.NextItem(drawPile.Cards);
            if (cardToExhaust != null)
            {
                await CardCmd.Exhaust(choiceContext, cardToExhaust);
            }
        }

        await CardPileCmd.RemoveFromCombat(this);
    }

    protected override async Task OnTurnEndInHand(
        PlayerChoiceContext choiceContext)
    {
        var drawPile = PileType.Draw.GetPile(Owner);
        // When the draw pile is empty, the turn-end effect does nothing and the card keeps sitting
        // in hand.
        if (drawPile.Cards.Count == 0) return;
        var rng = Owner.RunState.Rng.CombatCardSelection;
        var cardToExhaust = rng.NextItem(drawPile.Cards);
        if (cardToExhaust != null)
        {
            await CardCmd.Exhaust(choiceContext, cardToExhaust);
        }
    }
}
