/*
 * Moves up to 15 random cards from the owner's exhaust pile into the draw pile. It then autoplays
 * up to five random draw-pile cards for free and removes itself from combat. Both random picks use
 * the run's combat card-selection RNG. The draw pile is read only after the moves, so recovered
 * cards can be among those played.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.MonsterMoveStateMachine;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.AllIn;

public class Jackpot : AllInCard
{
    public Jackpot() : base(0, MegaCrit.Sts2.Core.Entities.Cards.CardType.Skill,
        MegaCrit.Sts2.Core.Entities.Cards.CardRarity.Event, TargetType.Self)
    {
    }
    
    public override string PortraitPath => CardPortrait("Jackpot.png");

    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
         [BrinovikKeyword.VirtualImage];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(15),
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var exhaustPile = PileType.Exhaust.GetPile(Owner);

        // A copy lets each pick be removed from the candidates without touching the pile, so no
        // card is moved twice.
        var cardsInExhaust = exhaustPile.Cards.ToList();

        // The moves are capped at the exhaust size. With 4 exhausted cards, min(15, 4) gives 4
        // moves.
        int toDrawPileCount = Math.Min(DynamicVars.Cards.IntValue, cardsInExhaust.Count);
        for (int i = 0; i < toDrawPileCount; i++)
        {
            CardModel? pickCard = Owner.RunState.Rng.CombatCardSelection.NextItem(cardsInExhaust);
            if (pickCard == null) continue;
            cardsInExhaust.Remove(pickCard);
            await CardPileCmd.Add(pickCard, PileType.Draw);
        }

        var drawPile = PileType.Draw.GetPile(Owner);
        var drawCards = drawPile.Cards.ToList();
        int toPlayCount = Math.Min(5, drawCards.Count);

        if (toPlayCount > 0)
        {
            Rng rng = Owner.RunState.Rng.CombatCardSelection;
            // Ordering by a random key per card shuffles the snapshot, so Take yields at most five
            // distinct random cards.
            var cardsToPlay = drawCards.OrderBy(_ => rng.NextInt(int.MaxValue))
                .Take(toPlayCount).ToList();

            foreach (var card in cardsToPlay)
            {
                card.SetToFreeThisTurn();
                await CardCmd.AutoPlay(choiceContext, card, null, AutoPlayType.Default);
            }
        }

        await CardPileCmd.RemoveFromCombat(this);
    }
}
