/*
 * Defines a one-cost common skill that applies Mllxnl and Mlmd in equal amounts to one chosen
 * enemy and may give its own player one Mlyq stack. The amount comes from the BleedCount variable
 * through GetActualAmount, which doubles it while the owner has Mlmllbnl, so upgrades to that
 * variable carry straight into OnPlay. ShouldApplyCurse reads the owner's Mlyq stacks at play time
 * to cap them. The maximum upgrade level lives in one field that both the saved property and the
 * setter share.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.DynamicVars;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using CardType = MegaCrit.Sts2.Core.Entities.Cards.CardType;
using Hook = MegaCrit.Sts2.Core.Hooks.Hook;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mllcgy : ModCardTemplate
{
    // 基础费用
    private const int energyCost = 1;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    // 修改增益基础值
    private const int BaseAmount = 5;

    // 诅咒相关常量
    private const int CurseGain = 1;        // 固定获得1层诅咒
    private const int CurseMaxThreshold = 5; // 上限（保持5层）

    /// <summary>
    /// Backs MaxUpgradeLevel. It starts at 1 and changes only through SavedMaxUpgradeLevel or
    /// SetMaxUpgradeLevel.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    [SavedProperty] public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    // 动态变量 
    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get
        {
            return new List<DynamicVar>
            {
                new DynamicVar("EVREVEL-MLQZZQ-MANA-REWARD", 0m).WithSharedTooltip("EVREVEL-MLQZZQ-EXTRA", "static_hover_tips"),
                new IntVar("BleedCount", BaseAmount),
                new YqxhVar(CurseGain)
            };
        }
    }

    public Mllcgy() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    ) {}

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Yqtx };

    protected override IEnumerable<IHoverTip> AdditionalHoverTips => new IHoverTip[]
    {
        HoverTipFactory.FromPower<Mllxnl>(),
        HoverTipFactory.FromPower<Mlmd>(),
        HoverTipFactory.FromPower<Mlmllbnl>()
    };

    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile("res://EVREVEL/ui/cards/mllcgy.png", null, GetFramePathByType());

    private string GetFramePathByType()
    {
        return "res://EVREVEL/ui/kakuang/skill.png";
    }

    // 自动检测流血增益（魔幻机遇×2）
    private int GetActualAmount()
    {
        // Uses the variable's base value, which the upgrade raises from 5 to 7. With Mlmllbnl, the
        // upgraded card therefore applies 14 of each power.
        int baseAmount = (int)this.DynamicVars["BleedCount"].BaseValue;
        if (Owner.Creature.HasPower<Mlmllbnl>())
        {
            return baseAmount * 2;  // 魔幻机遇：流血 5×2 = 10
        }
        return baseAmount;  // 默认：流血 5
    }

    private bool ShouldApplyCurse()
    {
        // The cap is checked before gaining, so the stack can reach 5 through this card but not
        // pass it. At 4 stacks the card adds one to reach 5, and at 5 or more it adds nothing.
        int curseCount = Owner.Creature.GetPowerAmount<Mlyq>();
        return curseCount < CurseMaxThreshold;
    }

    // 打牌逻辑 - 添加了魔幻机遇判断
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The card targets a single enemy, so a play without a target fails here before any
        // animation runs or any power is applied.
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");

        // 使用自动检测的流血数量
        int actualAmount = GetActualAmount();

        await CreatureCmd.TriggerAnim(this.Owner.Creature, "yqact", this.Owner.Character.CastAnimDelay);
        // Both powers get the same computed amount and are applied before the Mlyq check, so the
        // cap is judged on the stack count before this play.
        await PowerCmd.Apply<Mllxnl>(choiceContext, cardPlay.Target, actualAmount, Owner.Creature, this, false);
        await PowerCmd.Apply<Mlmd>(choiceContext, cardPlay.Target, actualAmount, Owner.Creature, this, false);
        if (ShouldApplyCurse())
        {
            await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, CurseGain, Owner.Creature, this, false);
        }
    }
    
    // 升级逻辑：增加魔幻增益效果
    protected override void OnUpgrade()
    {
        // 升级后基础数值变为7（默认5 + 2）
        DynamicVars["BleedCount"].UpgradeValueBy((decimal)2);
    }
}
