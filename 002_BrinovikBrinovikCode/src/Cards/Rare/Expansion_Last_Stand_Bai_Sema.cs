/*
 * Zero-cost skill card that adds a Last_Stand_Bai_Sema card to hand, pauses briefly, then grants
 * energy and draws cards. Each step is awaited in order, so the new card reaches the hand before
 * the draw.
 */
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using Brinovik.BrinovikCode.Cards.Token;

namespace Brinovik.BrinovikCode.Cards.Rare;
public class Expansion_Last_Stand_Bai_Sema : BrinovikCard
{
    // 能量消耗，卡牌类型，稀有度，目标类型
    public Expansion_Last_Stand_Bai_Sema() : base(0, CardType.Skill, CardRarity.Rare, TargetType.Self)
    {}
    public override string PortraitPath => CardPortrait("ExpansionLastStandBaiSema.png");
    protected override IEnumerable<DynamicVar> CanonicalVars => [new EnergyVar(10),new CardsVar(4)];
    protected override IEnumerable<IHoverTip> ExtraHoverTips => 
    [EnergyHoverTip,HoverTipFactory.FromCard<Last_Stand_Bai_Sema>()];
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        await CardPileCmd.AddGeneratedCardToCombat(CombatState.CreateCard<Last_Stand_Bai_Sema>(Owner), PileType.Hand, Owner);
        // A half-second pause separates adding the card from the energy gain and the draw.
        await Cmd.Wait(0.5f);
        await PlayerCmd.GainEnergy(DynamicVars.Energy.IntValue, Owner);
        await CardPileCmd.Draw(choiceContext, DynamicVars.Cards.BaseValue, Owner);
    }

    protected override void OnUpgrade()
    { DynamicVars.Energy.UpgradeValueBy(2m);
        DynamicVars.Cards.UpgradeValueBy(2m);
    }
}
