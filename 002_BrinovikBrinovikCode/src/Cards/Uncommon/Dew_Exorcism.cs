/*
 * Zero-cost attack that plays the Brinovik attack animation, deals 8 damage (11 upgraded) to the
 * chosen enemy, then switches the animation back to idle.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Uncommon;

/// <summary>
/// 驱露：造成 8 点伤害（升级 +3）。
/// </summary>
public class Dew_Exorcism : BrinovikCard
{
    public Dew_Exorcism() : base(
        cost: 0,
        type: CardType.Attack,
        rarity: CardRarity.Uncommon,
        target: TargetType.AnyEnemy)
    {
    }

    public override string PortraitPath => CardPortrait("DewExorcism.png");

    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        new DamageVar(8m, DamageProps.card)
    };

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Awaited before damage, so the hit follows the start of the 3 second attack animation.
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature, duration: 3f);

        await DamageCmd
            .Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);

        // Returning to idle only after damage resolves keeps the attack pose during the hit.
        BrinovikAnimHelper.SwitchToIdle();
    }

    protected override void OnUpgrade()
    {
        // 8 plus 3 gives 11 damage when upgraded.
        DynamicVars.Damage.UpgradeValueBy(3m);
    }
}
