/*
 * Attack card that hits the chosen enemy for heavy damage, draws cards, and then takes away the
 * owner's energy. The damage runs between the attack animation and the return to idle. The draw
 * and the energy loss follow in that order.
 */
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Rare;
public class Finish_Blow : BrinovikCard
{
    // 能量消耗，卡牌类型，稀有度，目标类型
    public Finish_Blow() : base(3, CardType.Attack, CardRarity.Rare, TargetType.AnyEnemy)
    {}
    public override string PortraitPath => CardPortrait("FinishBlow.png");
    protected override IEnumerable<DynamicVar> CanonicalVars => [new DamageVar(36, ValueProp.Move),new CardsVar(3)];
    protected override IEnumerable<IHoverTip> ExtraHoverTips => 
    [EnergyHoverTip];
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // ===== 第一步：玩家攻击动画 =====
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature);

        // ===== 第二步：伤害 =====
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);
        
        // ===== 第三步：重置玩家动画 =====
        BrinovikAnimHelper.SwitchToIdle();
        await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner);
        // This requests the loss of 999999 energy, far above anything these cards grant, and only
        // after the draw has finished.
        await PlayerCmd.LoseEnergy(999999m, Owner);
    }

    protected override void OnUpgrade()
    { DynamicVars.Damage.UpgradeValueBy(4m);
        DynamicVars.Cards.UpgradeValueBy(1m);
    }
}
