/*
 * Skill card that creates a batch of Amulet_Throwing cards and puts them at the bottom of the
 * owner's draw pile. All the cards are created first, then added in a single call, and that call's
 * result is passed to the pile-add preview.
 */
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Rare;
public class Amulet_Creation_Technique : BrinovikCard
{
    // 能量消耗，卡牌类型，稀有度，目标类型
    public Amulet_Creation_Technique() : base(3, CardType.Skill, CardRarity.Rare, TargetType.Self)
    {}
    public override string PortraitPath => CardPortrait("AmuletCreationTechnique.png");
    protected override IEnumerable<DynamicVar> CanonicalVars => [new CardsVar(4)];
    protected override IEnumerable<IHoverTip> ExtraHoverTips => 
    [HoverTipFactory.FromCard<Amulet_Throwing>()];
   protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The count is 4, or 5 after upgrade; a count of zero leaves the list empty.
        int count = DynamicVars.Cards.IntValue;
        var amulets = new List<CardModel>();

        // 第一步：生成 N 张 Amulet_Throwing
        for (int i = 0; i < count; i++)
        {
            amulets.Add(CombatState.CreateCard<Amulet_Throwing>(Owner));
        }

        // 第二步：加入抽牌堆并刷新预览
        var result = await CardPileCmd.AddGeneratedCardsToCombat(amulets, PileType.Draw, Owner, CardPilePosition.Bottom);
        CardCmd.PreviewCardPileAdd(result); // 1.2秒飞行预览
    }

    protected override void OnUpgrade()
    {
        DynamicVars.Cards.UpgradeValueBy(1m);
    }
}
