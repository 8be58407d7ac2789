/*
 * A zero-energy attack that also costs one mana and lowers the owner's maximum mana by one each
 * time it is played. On play it lowers the max through the relic or the power that tracks it, then
 * plays the cast animation and sound. It then picks one hittable enemy at random and deals the
 * base damage scaled by mana over ten. The card's dynamic variables repeat that scaling, so the
 * shown damage follows current mana. Upgrading raises the base and keeps those variables in step.
 */
using MegaCrit.Sts2.Core.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Combat;
using MegaCrit.Sts2.Core.Commands.Builders;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Logging;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Models.Orbs;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Nodes.Cards;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx.Backgrounds;
using MegaCrit.Sts2.Core.Random;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Relics;
using EVREVEL.Scripts.Cards;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Keywords;
using Godot;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx.Cards;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Relics;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlwxmq : ModCardTemplate
{
    private const int energyCost = 0;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = true;
    /// <summary>
    /// Both MaxUpgradeLevel and the saved property read this field, so a value given to
    /// SetMaxUpgradeLevel is kept in the run save and sets how many upgrades the card accepts.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }
    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    private const int ManaCost = 1;
    /// <summary>
    /// OnPlay scales this field, not the dynamic variable, so OnUpgrade has to update both.
    /// </summary>
    private int _baseDamage = 12;

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        //通用
        ModCardVars.Computed("ManaCost", ManaCost,
            (card, target) =>
            {
                // The shown mana cost drops by the owner's Mlxhtz amount and never goes below
                // zero. With cost 1 and 2 Mlxhtz it shows 0; without the power it shows 1.
                var creature = card?.Owner?.Creature;
                var mlxhtzAmount = creature?.GetPowerAmount<Mlxhtz>() ?? 0;
                return mlxhtzAmount > 0 ? Math.Max(0, ManaCost - mlxhtzAmount) : ManaCost;
            }),
        
        new CalculationBaseVar(_baseDamage),
        new ExtraDamageVar(1),
        new CalculatedDamageVar(ValueProp.Move)
            .WithMultiplier((card, target) =>
            {
                if (card == null) return 0m;

                var creature = card.Owner?.Creature;
                if (creature == null) return 0m;

                // 获取当前魔力（不包含本卡的消耗，因为费用已经支付了）
                int currentMana = SecondaryResourceCmd.Get(card.Owner, ManaConstants.FullId);

                // 伤害倍率 = 当前魔力 / 10
                // The var adds the base to this value, so the base is taken off here to match OnPlay.
                int calculationBase = (int)card.DynamicVars.CalculationBase.BaseValue;
                // With base 12 and 5 mana: (int)(12 * 0.5) = 6, minus 12 gives -6, and adding the
                // base back shows 6. The int cast truncates, so 7 mana shows 8, not 8.4.
                return (int)(calculationBase * ((decimal)currentMana / 10)) - calculationBase;
            })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mltx,
        MyKeywords.Cspy
    ];

    public override CardAssetProfile AssetProfile => new
        (PortraitPath: "res://EVREVEL/ui/cards/mlwxmq.png", FramePath: GetFramePathByType(),
            OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
        );

    // 根据卡牌类型设置边框图片
    private string GetFramePathByType()
    {
        // type is the constant Attack, so this resolves to the attack frame.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png",
        };
    }

    public Mlwxmq() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        // This charges 1 mana per play on top of the 0 energy cost. OnPlay's "+ ManaCost"
        // reconstruction relies on this value being ManaCost.
        this.SecondaryCosts().Set(ManaConstants.FullId, ManaCost);
    }

    #region 音效

    private void PlayAttackSound()
    {
        var attackSound = GD.Load<AudioStreamMP3>("res://EVREVEL/sounds/mledgx.mp3");
        if (attackSound != null)
        {
            var player = new AudioStreamPlayer
            {
                Stream = attackSound
            };
            // The player frees itself when playback ends, so no audio node is left behind after
            // each play.
            player.Finished += () => player.QueueFree();
            NCombatRoom.Instance?.AddChildSafely(player);
            player.Play();
        }
    }

    #endregion

    #region 特效
    private void PlayEffect(Creature? target)
    {
        var blastVfx = NBolasVfx.Create(Owner.Creature, target);
        if (blastVfx != null)
        {
            blastVfx.Modulate = new Color("aa44ff");
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(blastVfx);
        }
    }
    #endregion

    private int GetMaxMana()
    {
        return ManaConstants.GetEffectiveMax(Owner);
    }

    private async Task ReduceMaxMana(PlayerChoiceContext choiceContext, int reduceAmount = 1)
    {
        // 优先使用魔力腐蚀遗物
        var manaRelic = this.Owner.GetRelic<Mlyw>();
        if (manaRelic != null)
        {
            // The relic takes precedence over the power. The new max is clamped at zero: max 3
            // with a reduction of 1 becomes 2, and max 0 stays 0.
            int newMaxMana = Math.Max(0, manaRelic.MaxMana - reduceAmount);
            manaRelic.SetMaxMana(newMaxMana);
        }
        // 否则使用洗魔机制
        else if (this.Owner.Creature.HasPower<Mlsmmz>())
        {
            // Applying the difference newMax - currentMax leaves the power's amount at newMax.
            // With 3 stacks and a reduction of 1 it applies -1. With neither relic nor power,
            // nothing is reduced.
            int currentMax = this.Owner.Creature.GetPowerAmount<Mlsmmz>();
            int newMax = Math.Max(0, currentMax - reduceAmount);
            await PowerCmd.Apply<Mlsmmz>(choiceContext, Owner.Creature, newMax - currentMax, Owner.Creature, null,
                false);
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // ✅ 出牌时自动扣除 1 点最大魔力
        await ReduceMaxMana(choiceContext);


        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);
        PlayAttackSound();

        // Max mana has already been lowered by this point, so with no hittable enemy the play ends
        // without damage and keeps that reduction.
        var enemies = CombatState?.HittableEnemies.ToList();
        if (enemies == null || enemies.Count == 0) return;

        // Only one enemy is hit, drawn from the run's combat-target RNG.
        var rng = this.Owner.RunState.Rng.CombatTargets;
        var target = rng.NextItem(enemies);
        if (target == null) return;

        PlayEffect(target);

        // Adding ManaCost back rebuilds the pool as it was before the cost was paid. With 4 mana
        // left: 4 + 1 = 5, and 12 * 5 / 10 deals 6; upgraded, 15 * 0.5 truncates to 7.
        int manaBeforeDeduction = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId) + ManaCost;
        int calculatedDamage = (int)(_baseDamage * ((decimal)manaBeforeDeduction / 10));

        await DamageCmd.Attack(calculatedDamage)
            .FromCard(this, cardPlay)
            .Targeting(target)
            .WithHitFx("vfx/vfx_starry_impact")
            .Execute(choiceContext);
    }




    protected override void OnUpgrade()
    {
        // Raises the base from 12 to 15 and copies it into CalculationBase, so the preview and
        // OnPlay scale the same base.
        _baseDamage += 3;
        DynamicVars.CalculationBase.BaseValue = _baseDamage;
    }
}
