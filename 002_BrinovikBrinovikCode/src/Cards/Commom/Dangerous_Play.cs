/*
 * A one-cost attack that first creates a Curse, places it on top of its owner's draw pile and
 * previews it, then strikes one enemy for 12 damage, or 16 once upgraded. Because the curse goes
 * in before the hit, the owner's next draw takes it unless something reorders the pile first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Cards.Status;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Commom;
public class Dangerous_Play : BrinovikCard
{
    //名字    费用  类型     稀有度    目标
	public Dangerous_Play():base(1,CardType.Attack,CardRarity.Common,TargetType.AnyEnemy)
    {
    }
    public override string PortraitPath => CardPortrait("DangerousPlay.png");

    // 描述变量
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(12, DamageProps.card),
    ];

    // 悬浮提示
    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Curse>(),
    };
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 创建状态牌
        var curse = CombatState.CreateCard<Curse>(Owner);
            
        // 添加到抽牌堆
        var result = await CardPileCmd.AddGeneratedCardToCombat(curse, PileType.Draw, Owner, CardPilePosition.Top);

        
        // 预览展示
        CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.MessyLayout);
        // The half-second pause lets the curse preview show before the attack animation starts.
        await Cmd.Wait(0.5f, false);
        
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .Execute(choiceContext);

        BrinovikAnimHelper.SwitchToIdle();
    }

    protected override void OnUpgrade()
    {
        // The upgrade adds 4 to the base 12, so the hit becomes 16.
        DynamicVars.Damage.UpgradeValueBy(4m);
    }
}
