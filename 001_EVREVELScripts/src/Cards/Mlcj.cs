/*
 * Defines a rare all-enemy attack card that spends mana from a secondary resource and scales its
 * damage by the mana held when it is played. Its dynamic vars repeat the cost and damage math that
 * OnPlay performs, so the card text and the real effect follow the same formulas. OnPlay runs in a
 * fixed order: cast animation and sound, mana spend, self-damage if mana fell short, collecting
 * cards to exhaust, visuals, the all-enemy hit, exhausting those cards, then self-debuffs on a
 * short cast. Each upgrade raises the damage base by 15, and the number of allowed upgrades is
 * saved per card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Assets;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Entities.Cards.Mods;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Cards.DynamicVars;
using MegaCrit.Sts2.Core.Entities.Creatures;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELAct1Epoch))]
public class Mlcj : ModCardTemplate
{
    /// <summary>
    /// These constants go to the base constructor, and type also picks the frame art in
    /// GetFramePathByType.
    /// </summary>
    const int energyCost = 3;
    const CardType type = CardType.Attack;
    const CardRarity rarity = CardRarity.Rare;
    const TargetType targetType = TargetType.AllEnemies;
    const bool shouldShowInCardLibrary = true;

    // === 法力参数 ===
    private const int BaseManaCost = 15;   // 基础费用与升级增幅 +15

    // === 伤害参数（原始值，用于升级递增）===
    private const int BaseDamage = 33;

    // === 升级相关 ===
    private int _maxUpgradeLevel = 1;

    // === 运行时伤害基准（升级时递增） ===
    private int _baseDamage = BaseDamage;

    // === 保存 ===
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    /// <summary>
    /// The limit lives in a field saved through SavedMaxUpgradeLevel, so a limit raised with
    /// SetMaxUpgradeLevel survives a save. Each upgrade it permits runs OnUpgrade again.
    /// </summary>
    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    /// <summary>外部调用，设置最大升级次数。</summary>
    public void SetMaxUpgradeLevel(int value) => _maxUpgradeLevel = value;

    /// <summary>
    /// These vars drive the card text only. OnPlay repeats the cost and damage math itself, using
    /// _baseDamage and the live mana. The tooltip var's value of 0 takes part in no formula here.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => new DynamicVar[]
    {
        // 费用：基础 15，有 Mlxhtz 时减去其层数（最低 0）
        ModCardVars.Computed("ManaCost", (BaseManaCost), static (card, _) =>
        {
            // The null-conditionals let the text render when the card has no owner or creature,
            // for example in the library, where the cost then shows the full 15.
            var creature = card?.Owner?.Creature;
            int mlxhtzAmount = creature?.GetPowerAmount<Mlxhtz>() ?? 0;
            // This is the same rule OnPlay applies: Mlxhtz 4 gives a cost of 11, and Mlxhtz 20 is
            // clamped to 0.
            return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
        }),

        // 额外说明提示
        new DynamicVar("EVREVEL-MLCJ-MANA-REWARD", 0)
            .WithSharedTooltip("EVREVEL-MLCJ-EXTRA", "static_hover_tips"), 

        // 基础伤害 33，额外伤害倍数为 1
        new CalculationBaseVar((decimal)_baseDamage),
        new ExtraDamageVar(1m),

        // 最终伤害 = 计算基数 × 当前法力 / 10
        new CalculatedDamageVar(ValueProp.Move).WithMultiplier(
            static (card, target) =>
            {
                // With no owner the multiplier is 0, so the text shows only the base.
                if (card == null) return 0m;
                if (card.Owner == null) return 0m;
                int mana = SecondaryResourceCmd.Get(card.Owner, ManaConstants.FullId);
                // The var adds CalculationBase to this CalculationBase × mana / 10, so the card text
                // shows base × (1 + mana × 0.1), as OnPlay deals: with 20 mana and base 33, 99 (33
                // + 66).
                return (decimal)(int)card.DynamicVars.CalculationBase.BaseValue
                    * ((decimal)mana / 10m);
            }
        ),
    };

    public override IEnumerable<CardKeyword> CanonicalKeywords => new[]
    {
        CardKeyword.Exhaust,
        MyKeywords.Mltx
    };

    protected override IEnumerable<string> ExtraRunAssetPaths => NGroundFireVfx.AssetPaths;

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
        PortraitPath: "res://EVREVEL/ui/cards/mlcj.png",
        FramePath: GetFramePathByType()
    );

    /// <summary>以卡牌基础类型选择框的底框。</summary>
    private string GetFramePathByType()
    {
        // The switch runs on the constant type, so this card always gets the attack frame.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Power  => "res://EVREVEL/ui/kakuang/power.png",
            CardType.Skill  => "res://EVREVEL/ui/kakuang/skill.png",
        };
    }

    public Mlcj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    // 音效播放辅助
    private void PlayCastSound()
    {
        // The sound is loaded on every play, and a missing file just skips it.
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/castyx.mp3");
        if (stream == null) return;

        var player = new AudioStreamPlayer();
        player.Stream = stream;
        // The player frees itself when playback ends, so casts leave no players behind.
        player.Finished += () => player.QueueFree();
        NCombatRoom.Instance?.AddChildSafely(player);
        player.Play();
    }

    /// <summary>
    /// 播放攻击效果：挥剪音效 + 屏幕火焰特效 + 全屏特效。
    /// </summary>
    private void PlayAttackEffect()
    {
        // 1. 挥剪音效
        var stream = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mlcj.mp3");
        if (stream != null)
        {
            var player = new AudioStreamPlayer();
            player.Stream = stream;
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }

        // 2. 屏幕火焰特效
        Color fireColor = new Color("FF8C00");
        // Both vignette colours are the same orange, and the vignette goes on the global UI rather
        // than in the combat room.
        var vignette = NSmokyVignetteVfx.Create(fireColor, fireColor);
        if (vignette != null)
            NRun.Instance?.GlobalUi?.AddChildSafely(vignette);

        VfxCmd.PlayFullScreenInCombat("vfx/vfx_dramatic_entrance_fullscreen",Owner.Creature);

    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {

        // ---------- 0. 触发自己的施法动画 ----------
        ThinkCmd.Play(
            new LocString("combat_messages", "MLCJ_SELF_EXPLODE"),
            Owner.Creature);
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);

        // ---------- 1. 尝试消耗法力（全力施法：消耗全部） ----------
        PlayCastSound();

        // Mana is read before spending, and this pre-spend value is what scales the damage below,
        // so spending never lowers the hit.
        int playerMana = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
        int actualCost = BaseManaCost;
        int mlxhtzAmount = Owner.Creature.GetPowerAmount<Mlxhtz>();
        if (mlxhtzAmount > 0) actualCost = Math.Max(0, BaseManaCost - mlxhtzAmount);
        // A full cast means mana is below the cost. With a cost of 15 and 6 mana, all 6 are spent
        // and 9 are missing.
        bool isFullCast = playerMana < actualCost;
        int missingMana = isFullCast ? actualCost - playerMana : 0;

        int manaToSpend = Math.Min(playerMana, actualCost);

        // 2. 只要有法力可消耗，就全部消耗光
        if (manaToSpend > 0)
        {
            await SecondaryResourceCmd.Spend(Owner, ManaConstants.FullId, manaToSpend);
        }

        // ---------- 3. 全力施法：按缺少的法力对自身造成最大生命值百分比伤害 ----------

        if (isFullCast)
        {
            // 缺少的法力折算：missingMana %
            float percent = missingMana / 100f;
            int maxHp     = Owner.Creature.MaxHp;
            // Each missing point of mana costs 1% of max HP, rounded up: 9 missing on 70 max HP is
            // 6.3, so 7 damage, dealt as unblockable and unpowered.
            int damage    = (int)Math.Ceiling(maxHp * percent);

            VfxCmd.PlayOnCreatureCenter(Owner.Creature, "vfx/vfx_bloody_impact");
            await CreatureCmd.Damage(choiceContext,
                                     Owner.Creature,
                                     damage,
                                     ValueProp.Unblockable | ValueProp.Unpowered | ValueProp.Move,
                                     Owner.Creature,
                                     this);
        }

        // ---------- 4. 计算最终伤害并攻击 ----------
        float multiplier = 1f + playerMana * 0.1f;   // 现有法力×10%倍率加成
        // The product is truncated toward zero: base 33 with 7 mana gives 33 × 1.7 = 56.1, so 56.
        // After one upgrade, base 48 with 20 mana gives 144.
        int finalDamage = (int)(_baseDamage * multiplier);

        // 弃牌堆与抽牌堆中带 Mlcf 的牌，以及弃牌堆、抽牌堆中的所有状态牌
        var discardCards = PileType.Discard.GetPile(Owner).Cards;
        var drawCards    = PileType.Draw.GetPile(Owner).Cards;
        // Cards are collected before the attack, so anything that enters these piles during the
        // hit is not exhausted.
        var cardsToExhaust = new List<CardModel>();

        // 1. 弃牌堆 + 抽牌堆中带 Mlcf 关键词的牌
        cardsToExhaust.AddRange(discardCards.Where(card => card != this && card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
        cardsToExhaust.AddRange(drawCards.Where(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));

        // 2. 弃牌堆 + 抽牌堆中的状态牌
        cardsToExhaust.AddRange(discardCards.Where(card => card != null && card.Type == CardType.Status));
        cardsToExhaust.AddRange(drawCards.Where(card => card != null && card.Type == CardType.Status));

        // A status card that also has Mlcf is added twice above, and Distinct keeps one copy so it
        // is exhausted only once.
        cardsToExhaust = cardsToExhaust.Distinct().ToList();
        
        PlayAttackEffect();

        // ---------- 5.1 对所有存活敌方目标依次施加火焰特效，然后造成伤害 ----------
        // 先播放全部目标的火焰特效，再执行伤害
        List<Creature>? hittableEnemies = CombatState?.HittableEnemies.ToList();
        // The target list is a copy made before the loop, and every target's fire effect and sound
        // start before any damage is dealt.
        if (hittableEnemies != null)
        {
            foreach (Creature enemy in hittableEnemies)
            {
                NGroundFireVfx? fireVfx = NGroundFireVfx.Create(enemy, VfxColor.Red);
                if (fireVfx != null)
                {
                    SfxCmd.Play("event:/sfx/characters/attack_fire");
                    fireVfx.Scale = Vector2.One * 1.5f;
                    NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(fireVfx);
                }
            }
        }

         // ---------- 5.2 造成伤害 ----------
         if (CombatState != null)
         {
             await DamageCmd.Attack(finalDamage)
                 .FromCard(this, cardPlay)
                 .TargetingAllOpponents(CombatState)
                 .Execute(choiceContext);
         }
         else
         {
             // With no combat state the card stops here, skipping both the exhaust step and the
             // self-debuffs.
             return;
         }

         // ---------- 6. 批量消耗带 Mlcf 的牌（抹除一切现实痕迹） ----------
         foreach (var card in cardsToExhaust)
         {
             // Exhausts run one at a time, each awaited in list order.
             await CardCmd.Exhaust(choiceContext, card);
         }
         
         
           // ---------- 6.2 全力施法：自身获得易伤、脆弱和虚弱 ----------
         if (isFullCast)
         {
             // Each of the three debuffs is 3 stacks that the owner applies to itself.
             await PowerCmd.Apply<VulnerablePower>(choiceContext, Owner.Creature, 3,
                 Owner.Creature, this);
             await PowerCmd.Apply<FrailPower>(choiceContext, Owner.Creature, 3,
                 Owner.Creature, this);
             await PowerCmd.Apply<WeakPower>(choiceContext, Owner.Creature, 3,
                 Owner.Creature, this);
         }
    }
    
    

    protected override void OnUpgrade()
    {
        // The mana cost constant is reused as the step, so 33 becomes 48 and then 63 on a second
        // upgrade.
        _baseDamage += BaseManaCost; // 计算基数每次 +15
        // This pushes the new base into the var so the card text matches the damage OnPlay deals.
        DynamicVars.CalculationBase.BaseValue = (decimal)_baseDamage;
    }
}
