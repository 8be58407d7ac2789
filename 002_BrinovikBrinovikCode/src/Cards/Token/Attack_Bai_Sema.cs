using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Token;

/// <summary>
/// The attack of the Bai Sema tokens (beside AaccelerationBaiSema and Last_Stand_Bai_Sema), put on
/// top of the draw pile by Expansion_Attack_Bai_Sema: hits one enemy for its DamageVar, then leaves
/// the combat.
/// </summary>
public class Attack_Bai_Sema : BrinovikTokenCard
{
    public Attack_Bai_Sema()
        : base(1, CardType.Attack, CardRarity.Token, TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => BrinovikCard.CardPortrait("AttackBaiSema.png");

    public override IEnumerable<CardKeyword> CanonicalKeywords => [BrinovikKeyword.VirtualImage];

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(10m, DamageProps.card)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, 3f);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);
        BrinovikAnimHelper.SwitchToIdle();
        await CardPileCmd.RemoveFromCombat(this);
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Damage.UpgradeValueBy(5m);
    }
}
