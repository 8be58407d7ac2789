/*
 * Defines a rare attack card that deals damage equal to a percentage of the target's current HP,
 * rounded up, as unblockable and unpowered damage. It then applies Mllxnl and StrengthPower in
 * equal amounts to the target. That amount is the smallest n whose sum 1+2+…+n reaches the HP left
 * after the hit, minus the Mllxnl the target already has. The arithmetic runs twice: the
 * BleedCount computed variable does it for the card text, and OnPlay does it for the real effect,
 * so any change to one must be mirrored in the other. Upgrading raises the percentage from 25 to
 * 35 and lowers the energy cost by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Vfx.Colorful.Rain;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAct2Epoch))]
public class Mljdnz : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// Used as the starting value of _damagePercent and as the fallback inside the BleedCount
    /// calculation.
    /// </summary>
    private const int BaseDamagePercent = 25;

    /// <summary>
    /// Saved with the run and backed by the same field that MaxUpgradeLevel returns, so a cap
    /// changed through SetMaxUpgradeLevel persists.
    /// </summary>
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

    // 当前伤害百分比，动态变量
    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// Holds the percentage that OnPlay actually uses; OnUpgrade raises it and copies it into the
    /// DamagePercent variable.
    /// </summary>
    private int _damagePercent = BaseDamagePercent;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
     [
        // DamageVar 永远设为 0
        new DamageVar(0m, ValueProp.Move),
        // 将真实的伤害百分比以整数形式暴露给界面变量提取（用于根据百分比构建出卡牌描述）
        new IntVar("DamagePercent", _damagePercent),
        ModCardVars.Computed(
                "BleedCount",
                0,
                (card, target) =>
                {
                    // With no target selected there is no HP to measure, so the preview shows 0.
                    if (target == null) return 0m;

                    // 获取基础的伤害比例 DamagePercent
                    int percent = BaseDamagePercent;
                    // 用 CardModel 原生的 DynamicVars 来安全拿，如果是面板预览卡也能准确照顾到升级后的值
                    if (card != null && card.DynamicVars.TryGetValue("DamagePercent", out var dvDamagePercent))
                    {
                        // Taking the percentage from the card's own variable lets an upgraded card
                        // preview 35 instead of the base 25.
                        percent = (int)dvDamagePercent.BaseValue;
                    }

                    decimal percentMult = (decimal)percent / 100m;
                    decimal currentHp = target.CurrentHp;

                    // ceil(当前血量 * 百分比)
                    int rawDamage = (int)Math.Ceiling(currentHp * percentMult);

                    // 剩余的血量
                    decimal remainingHp = currentHp - rawDamage;

                    // 求出能在剩余的血量上吃满 ceil 值的最小流血层数
                    int bleedAmount = GetBleedAmountForDamage((int)Math.Ceiling(remainingHp));

                    // 扣除目标已有的流血层数
                    int existingBleed = target.GetPowerAmount<Mllxnl>();
                    // Clamps at 0 so a target that already has enough Mllxnl shows nothing to add.
                    int finalBleed = Math.Max(0, bleedAmount - existingBleed);

                    return (decimal)finalBleed;
                })
     ];
    /// <summary>
    /// Adds a hover tip for Mllxnl, because the card text refers to it without it being a keyword.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mllxnl>()
    ];
    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mlfl];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mljdnz.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        // Switches on the constant type, which is Attack here, so this always returns the attack
        // frame.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    public Mljdnz() : base(
            energyCost,
            type,
            rarity,
            targetType,
            shouldShowInCardLibrary
        )
    {
    }

    public override async Task OnEnqueuePlayVfx(Creature? target)
    {
        // Plays the owner's attack animation, with the character's cast delay, when the card is
        // queued.
        await CreatureCmd.TriggerAnim(Owner.Creature, "attack", Owner.Character.CastAnimDelay);
    }
    /// <summary>
    /// 根据目标伤害计算所需的流血层数
    /// </summary>
    /// <param name="targetDamage">目标伤害</param>
    /// <returns>所需流血层数</returns>
    private static int GetBleedAmountForDamage(int targetDamage)
    {
        // Zero or negative remaining HP needs no stacks, which also keeps the square root argument
        // at 1 or more.
        if (targetDamage <= 0)
            return 0;
        // Solves n(n+1)/2 >= targetDamage for the smallest whole n. For 10, the square root of 81
        // is 9, (9-1)/2 = 4, and 1+2+3+4 = 10. For 11, the square root of 89 is about 9.43, giving
        // 4.22, which rounds up to 5.
        return (int)Math.Ceiling((Math.Sqrt(1 + 8 * targetDamage) - 1) / 2);
    }

    /// <summary>
    /// 获取当前的伤害百分比
    /// </summary>
    /// <returns>当前伤害百分比</returns>
    public int GetCurrentDamagePercent()
    {
        return _damagePercent;
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The card targets any enemy, so a play without a target is treated as an error.
        ArgumentNullException.ThrowIfNull(cardPlay.Target);

        // ========== 计算伤害 ==========
        decimal currentHp = cardPlay.Target.CurrentHp;

        // 使用当前的伤害百分比计算伤害：Math.Ceiling(当前血量 * DamagePercent)
        int currentDamagePercent = GetCurrentDamagePercent();
        decimal percent = currentDamagePercent / 100m;

        // Worked case at 25% against 50 HP: 12.5 rounds up to 13, 37 HP remain, and 9 stacks are
        // needed because 45 >= 37 while 36 < 37. If the target already has 3 Mllxnl, 6 are
        // applied.
        int rawDamage = (int)Math.Ceiling(currentHp * percent);

        // 目标计算后的剩余血量 = 当前血量 - rawDamage
        decimal remainingHp = currentHp - rawDamage;

        // 计算该剩余血量的数量级极限上可以最大承受的伤害值 Math.Ceiling(remainingHp)
        // 根据该值求出所需的最小流血层数 bleedAmountNeeded
        int bleedAmount = GetBleedAmountForDamage((int)Math.Ceiling(remainingHp));

        // ========== 行流血层数 ==========
        // 当前流血层数
        int existingBleeding = cardPlay.Target.GetPowerAmount<Mllxnl>();

        // 实际行流血层数 = max(0, bleedAmountNeeded - 当前流血层数)
        // 因为需要让 O 层流血足以打出最大伤害值（总和等于 Math.Ceiling(remainingHp)），所以实际施加的是 O - 当前层数
        int amountToBleed = Math.Max(0, bleedAmount - existingBleeding);

        // 结算具体伤害
        var vfx = NShivThrowVfx.Create(Owner.Creature, cardPlay.Target, new Godot.Color("ff4444"));
        // Enlarges the throw effect threefold when creation succeeds; a null effect is still
        // passed on to AddChildSafely below.
        if (vfx != null)
        {
            vfx.Scale = new Vector2(3, 3);
        }

        var combatRoom = NCombatRoom.Instance;
        combatRoom?.CombatVfxContainer.AddChildSafely(vfx);

        // 在目标头顶产生一个烟雾弥漫的红色效果
        var smokyVfx = NSmokyVignetteVfx.Create(new Godot.Color("ff4444"), new Godot.Color("ff4444"));
        if (smokyVfx != null)
        {
            NRun.Instance?.GlobalUi.AddChildSafely(smokyVfx);
        }

        // 为目标主体增加溅射效果
        var creatureNode = NCombatRoom.Instance?.GetCreatureNode(cardPlay.Target);
        if (creatureNode != null)
        {
            var splashVfx = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Godot.Color("ff4444"));
            var room = NCombatRoom.Instance;
            room?.CombatVfxContainer.AddChildSafely(splashVfx);
        }

        // Unblockable and Unpowered make the hit land at exactly the precomputed amount, so the
        // remaining-HP figure used for the stack count stays valid.
        await CreatureCmd.Damage(choiceContext, cardPlay.Target, rawDamage, ValueProp.Unblockable | ValueProp.Unpowered, Owner.Creature, this);

        // 造成伤害后的溅射效果
        if (creatureNode != null)
        {
            var splashVfx = NSplashVfx.Create(creatureNode.VfxSpawnPosition, new Godot.Color("ff4444"));
            var room = NCombatRoom.Instance;
            room?.CombatVfxContainer.AddChildSafely(splashVfx);
        }

        // 施加流血和力量
        if (cardPlay.Target.IsAlive && amountToBleed > 0)
        {
            // Runs only if the target survived the hit and the stack count is positive, so neither
            // power is ever applied with zero.
            await PowerCmd.Apply<Mllxnl>(
                choiceContext,
                cardPlay.Target,
                amountToBleed,
                Owner.Creature,
                this);
            // Strength is applied in the same amount as Mllxnl, so the two amounts always match.
            await PowerCmd.Apply<StrengthPower>(
                choiceContext,
                cardPlay.Target,
                amountToBleed,
                Owner.Creature,
                this);
        }
    }

    /// <summary>
    ///     Applies the upgrade to this card.
    ///     Note: When this method is invoked, the card is already upgraded.
    ///     Therefore, in this method you should only focus on which properties(ex: Damage) you would like to upgrade
    ///     If you want to perform tasks across all upgrades, then override the Upgrade() method.
    /// </summary>
    protected override void OnUpgrade()
    {
        // 升级时增加伤害百分比
        _damagePercent += 10; // 25 -> 35
        // Keeps the DamagePercent variable, which the card text and the BleedCount preview read,
        // in step with the field that OnPlay uses.
        DynamicVars["DamagePercent"].BaseValue = _damagePercent;
        DynamicVars["BleedCount"].BaseValue = 1;

        // 费用减少1点
        if (EnergyCost.Canonical > 0)
        {
            // Guarded so the cost never goes below zero; from the canonical 3 it becomes 2.
            EnergyCost.UpgradeBy(-1);
        }
    }
}
