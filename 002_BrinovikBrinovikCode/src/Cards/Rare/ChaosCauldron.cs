/*
 * Skill card that plays cards from the owner's draw pile automatically, passing the count to
 * AutoPlayFromDrawPile in one call. The count is 3, or 4 after upgrade.
 */
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;

namespace Brinovik.BrinovikCode.Cards.Rare;
public class ChaosCauldron : BrinovikCard
{
    // 能量消耗，卡牌类型，稀有度，目标类型
    public ChaosCauldron() : base(2, CardType.Skill, CardRarity.Rare, TargetType.Self)
    {}
    public override string PortraitPath => CardPortrait("ChaosCauldron.png");
    protected override IEnumerable<DynamicVar> CanonicalVars => [new CardsVar(3)];
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        int count = DynamicVars.Cards.IntValue;
        // A count of zero or less returns without calling into the draw pile.
        if (count <= 0) return;

        await CardPileCmd.AutoPlayFromDrawPile(choiceContext, Owner, count); 
    }

    protected override void OnUpgrade()
    { DynamicVars.Cards.UpgradeValueBy(1m);  }
}
