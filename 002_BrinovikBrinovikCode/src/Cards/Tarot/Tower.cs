/*
 * Token tarot card with `VirtualImage`, no upgrades and zero cost. Playing it exhausts random
 * cards from the draw pile up to five times, then removes itself from combat. While it sits in
 * hand at turn end, it exhausts one random other card from the hand. Both effects use the
 * `CombatCardSelection` random stream.
 */
using Godot;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.DevConsole;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.PowersByCard;
using MegaCrit.Sts2.Core.MonsterMoves.Intents;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Tarot;

public class Tower : TarotCard
{
    public Tower() : base(0, CardType.Skill, CardRarity.Token, TargetType.Self) { }

    public override string PortraitPath => CardPortrait("Tower.png");

    public override int MaxUpgradeLevel => 0;

    public override bool HasTurnEndInHandEffect => true;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(5),
    ];
    
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
        new List<CardKeyword> {BrinovikKeyword.VirtualImage};

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The loop bound is the literal 5, not the `Cards` var, so editing `CardsVar(5)` alone
        // does not change how many cards are exhausted.
        for (int i = 0; i < 5; i++)
        {
            // The pile is re-read each pass because every exhaust shrinks it; with 3 cards in the
            // draw pile, three are exhausted and the fourth pass breaks out.
            CardPile drawPile = PileType.Draw.GetPile(Owner);
            if (drawPile.Cards.Count == 0)
                break;

            Rng rng = Owner.RunState.Rng.CombatCardSelection;
            CardModel? cardToExhaust = rng.NextItem(drawPile.Cards);
            if (cardToExhaust != null)
            {
                await CardCmd.Exhaust(choiceContext, cardToExhaust);
            }
        }
        await CardPileCmd.RemoveFromCombat(this);
    }

    protected override async Task OnTurnEndInHand(PlayerChoiceContext choiceContext)
    {
        CardPile handPile = PileType.Hand.GetPile(Owner);
        // Excluding itself means Tower never exhausts itself at turn end; if it is the only card
        // in hand, nothing happens.
        var otherCards = handPile.Cards.Where(c => c != this).ToList();
        if (otherCards.Count == 0) return;

        Rng rng = Owner.RunState.Rng.CombatCardSelection;
        CardModel? cardToExhaust = rng.NextItem(otherCards);
        if (cardToExhaust != null)
        {
            await CardCmd.Exhaust(choiceContext, cardToExhaust);
        }
    }
}
