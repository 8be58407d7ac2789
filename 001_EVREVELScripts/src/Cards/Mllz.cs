/*
 * Defines a two-cost basic attack that deals 8 damage to random enemies: one free hit, plus one
 * extra hit for each further mana payment the owner can afford, up to _maxExtraHits. OnPlay counts
 * the hits from current mana and passes the whole count to a single DamageCmd.Attack. The mana
 * itself is spent hit by hit in BeforeAttackHit, which this card receives as an
 * IAttackHitHookListener. That hook uses _hitCount, which OnPlay resets, to let the first hit
 * through free. The cost cut from Mlxhtz, floored at 0, is written out in four places, so any
 * change to the cost rule must be made in each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.AttackHits;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using CardType = MegaCrit.Sts2.Core.Entities.Cards.CardType;
using Hook = MegaCrit.Sts2.Core.Hooks.Hook;

namespace EVREVEL.Scripts.Cards;

// ==========================================
// Mllz 攻击卡片
// ==========================================
[RegisterCard(typeof(EvrevelCardPool))]
[RegisterArchaicToothTranscendence(typeof(Mllzsj))]
public class Mllz : ModCardTemplate, IAttackHitHookListener
{
    // 基础能量 - 2费
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Basic;
    private const TargetType targetType = TargetType.RandomEnemy;
    private const bool shouldShowInCardLibrary = true;

    // 基础法力消耗：3
    private const int BaseManaCost = 3;
    // 基础额外次数上限
    private const int BaseMaxExtraHits = 4;

    // 保存当前打出的 choiceContext 供内部方法使用
    private PlayerChoiceContext? _currentChoiceContext;
    /// <summary>
    /// Counts hook calls for this card during the current play. A value of 0 marks the free first
    /// hit.
    /// </summary>
    private int _hitCount = 0;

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

    /// <summary>
    /// Both the HitCount preview and OnPlay read this field live, so raising it in OnUpgrade
    /// changes both. It starts at 4 and becomes 6 after the upgrade.
    /// </summary>
    private int _maxExtraHits = BaseMaxExtraHits;

    // 动态变量
    // 将卡牌费用和预览次数写入动态变量，让游戏原生处理高亮与计算
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new DamageVar(8m, ValueProp.Move),
        ModCardVars.Computed(
            "ManaCost",
            BaseManaCost,
            (card, _) =>
            {
                var owner = card?.Owner?.Creature;
                var mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                // For example, Mlxhtz at 1 makes the cost 2, and Mlxhtz at 3 or more makes it 0.
                return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
            }),
        new IntVar("MaxHitCount", _maxExtraHits + 1),
        ModCardVars.Computed(
            "HitCount",
            1m,
            card =>
            {
                if (card is null) return 1m;
                var owner = card.Owner;
                if (owner is null) return 1m;

                var maxExtraHits = _maxExtraHits;
                var availableMana = SecondaryResourceCmd.Get(owner, ManaConstants.FullId);
                var mlxhtzAmount = owner.Creature.GetPowerAmount<Mlxhtz>();
                var actualCost = mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;

                // Below one cost the preview shows 1 hit. The first hit is free; the first cost is
                // subtracted before counting because the play pays it before OnPlay counts, so the
                // preview shows what OnPlay deals: with 9 mana at cost 3, 3 hits.
                if (availableMana < actualCost)
                    return 1m;

                var remainingMana = availableMana - actualCost;
                var extraHits = 0;
                // The loop stops when the next payment can't be met or when the extra-hit cap is
                // reached. At a cost of 0, only the cap ends it.
                while (remainingMana >= actualCost && extraHits < maxExtraHits)
                {
                    extraHits++;
                    remainingMana -= actualCost;
                }

                return 1m + extraHits;
            })
    ];

    // 构造函数 - 使用 Attack 类型
    public Mllz() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
        // 将法力注册为卡牌的次要消耗资源
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    // 添加撕裂和法力关键词
    public override IEnumerable<CardKeyword> CanonicalKeywords => new[] { MyKeywords.Mltx, MyKeywords.Mlfl };

    public override CardAssetProfile AssetProfile =>
        new CardAssetProfile("res://EVREVEL/ui/cards/mllz.png", null, GetFramePathByType());

    private string GetFramePathByType()
    {
        return "res://EVREVEL/ui/kakuang/attack.png";
    }

    // 打牌逻辑 - 通过 IAttackHitHookListener 拦截每一次攻击钩子
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // Stored so BeforeAttackHit can tell that OnPlay has run. The hook only tests this field
        // for null.
        _currentChoiceContext = choiceContext;
        _hitCount = 0; // 重置命中计数器

        // 计算实际消耗的法力
        var mlxhtzAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();
        var actualCost = mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;

        // 获取当前玩家拥有的法力
        var currentMana = SecondaryResourceCmd.Get(this.Owner, ManaConstants.FullId);

        // 计算总攻击次数:首次免费 + 额外消耗法力的次数
        var maxExtraHits = _maxExtraHits;
        // Example with Mlxhtz 1 (cost 2) and 7 mana: payments at 7, 5 and 3 leave 1 mana. That
        // gives 3 extra hits and 4 hits in total under the base cap of 4.
        var remainingMana = currentMana;
        var extraHits = 0;

        // 如果有足够的法力,尝试增加额外攻击次数
        while (remainingMana >= actualCost && extraHits < maxExtraHits)
        {
            extraHits++;
            remainingMana -= actualCost;
        }

        // 总攻击次数:首次 + 额外
        var hitCount = 1 + extraHits;

        // 如果战斗未开始或敌人不存在,直接返回
        if (CombatState == null)
            return;

        // 直接执行攻击
        var damage = (int)DynamicVars.Damage.BaseValue;

        // 使用 DamageCmd.Attack 一次性执行多次攻击
        await DamageCmd.Attack(damage)
            .WithHitCount(hitCount)
            .FromCard(this, cardPlay)
            .TargetingRandomOpponents(CombatState, true)
            .WithHitFx("vfx/vfx_starry_impact", "4444ff")
            .Execute(choiceContext);

        // 触发动画
        await CreatureCmd.TriggerAnim(this.Owner.Creature, "attack", this.Owner.Character.CastAnimDelay);
    }

    // 升级逻辑：增加伤害和额外攻击次数
    protected override void OnUpgrade()
    {
        // The upgrade takes damage from 8 to 11 and the total hit cap from 5 to 7.
        DynamicVars.Damage.UpgradeValueBy(3m);
        _maxExtraHits += 2; // 升级后最大额外攻击次数 +2
        // MaxHitCount is the total including the free hit, which is why 1 is added.
        DynamicVars["MaxHitCount"].BaseValue = _maxExtraHits + 1;
        // 预览次数重置，避免升级后沿用错误的上限
        DynamicVars["HitCount"].BaseValue = 1m;
    }

    // 接口实现：攻击命中前检查法力并扣除
    public async Task BeforeAttackHit(AttackHitContext context)
    {
        // 只拦截本卡牌打出的攻击
        if (context.CardSource != this)
            return;

        // 检查 choiceContext 是否可用（防止 OnPlay 首次调用前的意外触发）
        if (_currentChoiceContext == null)
            return;

        // 首次攻击免费，从第二次开始检查并扣除法力
        if (_hitCount > 0)
        {
            // 计算实际消耗的法力
            var mlxhtzAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();
            var actualCost = mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;

            // 检查是否还有足够的法力用于额外攻击
            var currentMana = SecondaryResourceCmd.Get(this.Owner, ManaConstants.FullId);
            // Mana and Mlxhtz are read again on every hit rather than taken from OnPlay's count,
            // so each payment uses the values at that moment.
            if (currentMana >= actualCost)
            {
                // 扣除法力用于这次额外攻击
                await SecondaryResourceCmd.Spend(this.Owner, ManaConstants.FullId, actualCost);
            }
            // 如果法力不足且已经进行了至少一次攻击，不扣除法力，让攻击继续（不影响已计算的总次数）
        }

        // Incremented for every hit of this card, including the free one and any unpaid ones, so
        // only the first hit of each play skips payment.
        _hitCount++;
    }

    // 接口实现：攻击命中后
    public async Task AfterAttackHit(AttackHitContext context)
    {
        // 保留以满足接口要求
        await Task.CompletedTask;
    }
}
