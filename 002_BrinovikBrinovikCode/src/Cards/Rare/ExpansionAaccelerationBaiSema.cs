/*
 * Power card that plays the character's cast animation and then applies
 * ExpansionAaccelerationBaiSemaPower to the owner with an amount of 1. The owner is the source and
 * this card is the cause.
 */
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Localization.Formatters;
using Brinovik.BrinovikCode.Cards.Token;
using Brinovik.BrinovikCode.Extensions;
using Brinovik.BrinovikCode.Powers;

namespace Brinovik.BrinovikCode.Cards.Rare;
public class ExpansionAaccelerationBaiSema : BrinovikCard
{
    // 能量消耗，卡牌类型，稀有度，目标类型
    public ExpansionAaccelerationBaiSema() : base(2, CardType.Power, CardRarity.Rare, TargetType.Self)
    {}

    protected override IEnumerable<IHoverTip> ExtraHoverTips => 
    [HoverTipFactory.FromCard<AaccelerationBaiSema>()];
    public override string PortraitPath => CardPortrait("ExpansionAaccelerationBaiSema.png");
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The animation is awaited with the character's cast delay, so the power is applied after
        // it.
        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        await PowerCmd.Apply<ExpansionAaccelerationBaiSemaPower>(choiceContext, Owner.Creature, 1m, Owner.Creature, this);
    }

    protected override void OnUpgrade()
    {    base.EnergyCost.UpgradeBy(-1);  }
}
