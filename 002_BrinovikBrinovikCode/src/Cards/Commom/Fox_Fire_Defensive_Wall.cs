/*
 * A two-cost skill that makes three Fox_Fire cards, upgrades each one when this card is upgraded,
 * and puts all three on top of its owner's draw pile in one add with a preview. It has no
 * OnUpgrade override, so its upgrade takes effect only through the IsUpgraded check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Cards.Token;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;

namespace Brinovik.BrinovikCode.Cards.Commom;
public class Fox_Fire_Defensive_Wall : BrinovikCard
{
    //名字    费用  类型     稀有度    目标
	public Fox_Fire_Defensive_Wall():base(2,CardType.Skill,CardRarity.Common,TargetType.Self)
    {
    }
    public override string PortraitPath => CardPortrait("FoxFireDefensiveWall.png");

    // 悬浮提示
    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        HoverTipFactory.FromCard<Fox_Fire>(),
    };
    
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var foxFires = new List<CardModel>();
        for (int i = 0; i < 3; i++)
        {
            
            // 创建3张一样的NewonaCard到抽牌堆
            var fox = CombatState.CreateCard<Fox_Fire>(Owner);
            // Each copy is upgraded right after it is created, before it reaches any pile.
            if (IsUpgraded)
            {
                CardCmd.Upgrade(new[] { fox }, CardPreviewStyle.MessyLayout);
            }
            foxFires.Add(fox);
            
        }
        // The whole list is added in one call, so the single preview below covers all three cards
        // together.
        var result = await CardPileCmd.AddGeneratedCardsToCombat(foxFires, PileType.Draw, Owner,
            CardPilePosition.Top);
        CardCmd.PreviewCardPileAdd(result, 1.2f, CardPreviewStyle.MessyLayout);
    }
}
