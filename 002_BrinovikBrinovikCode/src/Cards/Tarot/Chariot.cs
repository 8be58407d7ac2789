/*
 * A zero-cost tarot attack. It plays an attack animation, hits the chosen enemy for 7, returns the
 * owner to idle, draws one card and then takes itself out of combat. The damage and the draw count
 * both come from the two entries in CanonicalVars, so editing those values changes what the card
 * does.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Tarot;

public class Chariot : TarotCard
{
    public Chariot() : base(0, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy) { }

    public override string PortraitPath => TarotCard.CardPortrait("Chariot.png");

    /// <summary>
    /// Zero keeps the card at its base values, and no OnUpgrade exists here to react to an upgrade.
    /// </summary>
    public override int MaxUpgradeLevel => 0;

    public override System.Collections.Generic.IEnumerable<MegaCrit.Sts2.Core.Entities.Cards.CardKeyword> CanonicalKeywords =>
        new System.Collections.Generic.List<MegaCrit.Sts2.Core.Entities.Cards.CardKeyword> { BrinovikKeyword.VirtualImage };

    protected override System.Collections.Generic.IEnumerable<MegaCrit.Sts2.Core.Localization.DynamicVars.DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(7m, DamageProps.card),
        new CardsVar(1)
    };

    protected override async System.Threading.Tasks.Task OnPlay(
        MegaCrit.Sts2.Core.GameActions.Multiplayer.PlayerChoiceContext choiceContext,
        MegaCrit.Sts2.Core.Entities.Cards.CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3f);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();
        await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner);
        // This runs last, after both the hit and the draw, so the card is gone from combat once
        // its effect has resolved.
        await CardPileCmd.RemoveFromCombat(this);
    }
}
