/*
 * A tarot attack that hits one chosen enemy with damage computed from the owner's exhaust pile. It
 * then removes itself from combat. The more cards are exhausted, the larger the value this card
 * computes.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.ValueProps;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Tarot;

public class Emperor : TarotCard
{
    public Emperor()
        : base(0, CardType.Attack, CardRarity.Tarot, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("Emperor.png");
    public override int MaxUpgradeLevel => 0;

    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    /// <summary>
    /// The multiplier callback counts the owner's exhaust pile each time the damage is evaluated.
    /// The value therefore follows the pile as it grows during combat, not the count when the card
    /// was drawn.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CalculationBaseVar(0m), new ExtraDamageVar(1m), new CalculatedDamageVar(ValueProp.Move)
            .WithMultiplier((card, _) =>
            {
                var exhaustPile = PileType.Exhaust.GetPile(card.Owner);
                return exhaustPile.Cards.Count;
            })
    ];

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The card targets any enemy, so a play without a target is treated as an error before any
        // animation starts.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3f);
        await DamageCmd.Attack(DynamicVars.CalculatedDamage)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);
        // Return to idle only after the attack has resolved, so the attack animation covers the
        // whole hit.
        BrinovikAnimHelper.SwitchToIdle();
        // As with the other tarot cards, removing itself is the final step.
        await CardPileCmd.RemoveFromCombat(this);
    }
}
