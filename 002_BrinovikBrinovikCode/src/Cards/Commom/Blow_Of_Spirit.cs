/*
 * A three-cost attack that hits one chosen enemy for 12 damage and then grants its owner 1 energy;
 * the upgrade lowers the cost to 2. It also reacts before its owner draws a hand: while it lies in
 * the exhaust pile it plays itself again through the automatic-play command.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brinovik.BrinovikCode.Extensions;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;

namespace Brinovik.BrinovikCode.Cards.Commom;
public class Blow_Of_Spirit : BrinovikCard
{
    //名字    费用  类型     稀有度    目标
	public Blow_Of_Spirit():base(3,CardType.Attack,CardRarity.Common,TargetType.AnyEnemy)
    {
    }
    public override string PortraitPath => CardPortrait("BlowOfSpirit.png");

    // 描述变量
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new EnergyVar(1),
        new DamageVar(12,DamageProps.card),
    ];

    // 悬浮提示
    protected override IEnumerable<IHoverTip> ExtraHoverTips => new List<IHoverTip>
    {
        EnergyHoverTip,
    };
    
    // 关键词
    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        BrinovikKeyword.Automatic,
    ];
    
    /// <summary>
    /// The target is null-checked first, so a play with no target throws before any animation or
    /// damage happens.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 强制类型检查
        ArgumentNullException.ThrowIfNull(cardPlay.Target, nameof(cardPlay.Target));
        
        await BrinovikAnimHelper.PlayAttackAsync(Owner.Creature);
        await DamageCmd.Attack(DynamicVars.Damage.BaseValue)
            .FromCard(this)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_attack_slash")
            .Execute(choiceContext);  
        
        BrinovikAnimHelper.SwitchToIdle();
        
        // Energy is granted only after the hit resolves and uses the EnergyVar value of 1;
        // upgrading changes the cost, not this amount.
        await PlayerCmd.GainEnergy(DynamicVars.Energy.IntValue, Owner);
    }

    public override async Task BeforeHandDraw(Player player, PlayerChoiceContext choiceContext, ICombatState combatState)
    {
        // The null-conditional on Pile makes a card that sits in no pile skip the hook. The owner
        // check stops other players' draw steps from triggering it.
        if (Pile?.Type == PileType.Exhaust && player == Owner)
        {
            await CardCmd.AutoPlay(choiceContext, this);
        }
    }

    protected override void OnUpgrade()
    {
        EnergyCost.UpgradeBy(-1);
    }
}
