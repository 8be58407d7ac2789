/*
 * A zero-cost skill that gives its owner 1 energy and then draws cards: 1 by default, 2 after
 * upgrading.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;

namespace Brinovik.BrinovikCode.Cards.Commom;
public class Fast_Step : BrinovikCard
{
    //名字    费用  类型     稀有度    目标
	public Fast_Step():base(0,CardType.Skill,CardRarity.Common,TargetType.Self)
    {
    }

    // 图片
    public override string PortraitPath => CardPortrait("FastStep.png");

    // 描述变量
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new EnergyVar(1),
        new CardsVar(1),
    ];

    // 悬浮提示
    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        EnergyHoverTip,
    };
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await PlayerCmd.GainEnergy(DynamicVars.Energy.IntValue, Owner);
        // The draw count is read from the CardsVar base value, which starts at 1, and the energy
        // is granted before the draw.
        await CardPileCmd.Draw(choiceContext,DynamicVars.Cards.BaseValue, Owner);
    }

    protected override void OnUpgrade()
    {
        // Only the draw count rises on upgrade; the energy gain stays at 1.
        DynamicVars.Cards.UpgradeValueBy(1);
    }
}
