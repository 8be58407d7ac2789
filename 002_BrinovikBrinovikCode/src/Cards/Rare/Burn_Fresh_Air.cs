/*
 * Skill card that costs 5, grants 10 energy and then takes itself out of combat through
 * RemoveFromCombat.
 */
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Extensions;

namespace Brinovik.BrinovikCode.Cards.Rare;
public class Burn_Fresh_Air : BrinovikCard
{
    // 能量消耗，卡牌类型，稀有度，目标类型
    public Burn_Fresh_Air() : base(5, CardType.Skill, CardRarity.Rare, TargetType.Self)
    {}
    public override string PortraitPath => CardPortrait("BurnFreshAir.png");
    protected override IEnumerable<DynamicVar> CanonicalVars => [new EnergyVar(10)];
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [BrinovikKeyword.VirtualImage];
    protected override IEnumerable<IHoverTip> ExtraHoverTips => 
    [EnergyHoverTip];
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Energy is gained before the card is removed. The net gain is 5 at base cost and 6 once
        // upgraded.
        await PlayerCmd.GainEnergy(DynamicVars.Energy.IntValue, Owner);
        await CardPileCmd.RemoveFromCombat(this);
    }

    protected override void OnUpgrade()
    { base.EnergyCost.UpgradeBy(-1);
        AddKeyword(CardKeyword.Retain);
    }
}
