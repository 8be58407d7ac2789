/*
 * A three-energy token attack that plays a magic animation, hits every opponent for 66 in a single
 * attack and then removes itself from combat.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

public class Heaven_Chant : BrinovikTokenCard
{
    public Heaven_Chant()
        : base(3, CardType.Attack, CardRarity.Token, TargetType.AllEnemies)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("HeavenChant.png");

    /// <summary>
    /// Unlike the other tokens, this card makes no MaxUpgradeLevel override, so how far it can be
    /// upgraded is left to the base class.
    /// </summary>
    public override IEnumerable<CardKeyword> CanonicalKeywords => new List<CardKeyword>
    {
        BrinovikKeyword.VirtualImage
    };

    protected override IEnumerable<DynamicVar> CanonicalVars => new List<DynamicVar>
    {
        new DamageVar(66m, DamageProps.card)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayMagicAttackAsync(Owner.Creature, 3f);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .TargetingAllOpponents(CombatState)
            .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();
        await CardPileCmd.RemoveFromCombat(this);
    }

    /// <summary>
    /// Upgrading changes no number: the 66 damage stays the same, and Exhaust is the only thing
    /// added.
    /// </summary>
    protected override void OnUpgrade()
    {
        AddKeyword(CardKeyword.Exhaust);
    }
}
