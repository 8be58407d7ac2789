/*
 * A tarot card that, when played, exhausts every card currently in the owner's hand and then takes
 * itself out of combat. If it is instead still in hand when the turn ends, it exhausts one random
 * card from the owner's draw pile. Both paths use the combat card-selection RNG from the run state
 * for randomness.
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

public class Devil : TarotCard
{
    public Devil()
        : base(0, CardType.Skill, CardRarity.Tarot, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Devil.png");
    public override int MaxUpgradeLevel => 0;

    public override bool HasTurnEndInHandEffect => true;
    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Copy the hand first, because exhausting a card removes it from the hand while the loop
        // is still running.
        var handCards = PileType.Hand.GetPile(Owner).Cards.ToList();

        foreach (var card in handCards)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }
        // Removing itself last keeps this card out of the combat's piles afterwards.
        await CardPileCmd.RemoveFromCombat(this);
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {

        var drawPile = PileType.Draw.GetPile(Owner);
        // With an empty draw pile there is nothing to pick, so the end-of-turn effect does
        // nothing.
        if (drawPile.Cards.Count == 0) return;

        var rng = Owner.RunState.Rng.CombatCardSelection;
        var cardToExhaust = rng.NextItem(drawPile.Cards);

        if (cardToExhaust != null)
        {
            await CardCmd.Exhaust(choiceContext, cardToExhaust);
        }
    }
}
