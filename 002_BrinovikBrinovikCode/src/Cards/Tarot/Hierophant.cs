/*
 * A tarot card that picks up to five random cards from the exhaust pile and puts them into the
 * draw pile. It then removes itself from combat. Unlike the similar tarot cards, it exhausts
 * nothing in return.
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

public class Hierophant : TarotCard
{
    public Hierophant()
        : base(0, CardType.Skill, CardRarity.Tarot, TargetType.Self)
    {
    }

    public override string PortraitPath => CardPortrait("Hierophant.png");
    public override int MaxUpgradeLevel => 0;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(5)
    ];
    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var exhaustPile = PileType.Exhaust.GetPile(Owner);
        var cardsInExhaust = exhaustPile.Cards.ToList();
        // The number moved is capped by the size of the exhaust pile. With 3 exhausted cards, all
        // 3 move; with 8, 5 are chosen at random.
        var toDrawPileCount = Math.Min(DynamicVars.Cards.IntValue, cardsInExhaust.Count);

        for (var i = 0; i < toDrawPileCount; i++)
        {
            var cardToDrawPile = Owner.RunState.Rng.CombatCardSelection.NextItem(cardsInExhaust);
            if (cardToDrawPile != null)
            {
                // Removing the chosen card from the local copy prevents duplicate picks across
                // iterations.
                cardsInExhaust.Remove(cardToDrawPile);
                await CardPileCmd.Add(cardToDrawPile, PileType.Draw);
            }
        }

        await CardPileCmd.RemoveFromCombat(this);
    }
}
