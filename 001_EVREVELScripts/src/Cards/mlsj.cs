/*
 * Defines a mana-costing attack card whose effect depends on the target's block at play time.
 * Against a blocked target it strips all block, deals base damage, then restores the same block if
 * the target survives. Against an unblocked target it deals 1.5 times base damage and adds a
 * gaseous impact effect at the owner. The dynamic variables mirror this for previews: a mana cost
 * lowered by Mlxhtz and a multiplier that adds half the base damage only when the target has no
 * block. OnUpgrade raises the base by 4 and updates the preview base.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlsj : ModCardTemplate
{
    /// <summary>
    /// Persisted via SavedMaxUpgradeLevel and exposed as MaxUpgradeLevel; defaults to one upgrade.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// Read directly by OnPlay and mirrored into CalculationBase by OnUpgrade.
    /// </summary>
    private int _baseDamage = 12;

    private const int BaseManaCost = 2;

    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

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

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed(
            "ManaCost",
            BaseManaCost,
            (card, target) =>
            {
                // Each Mlxhtz stack lowers the shown cost of 2 by one, never below zero, and an
                // ownerless card shows 2.
                var owner     = card?.Owner?.Creature;
                int mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                return (decimal)(mlxhtzAmount > 0 ? System.Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost);
            }),
        new DynamicVar("EVREVEL-MLSJ-MANA-REWARD", 0m)
            .WithSharedTooltip("EVREVEL-MLSJ-EXTRA", "static_hover_tips"),
        new CalculationBaseVar((decimal)_baseDamage),
        new ExtraDamageVar(1m),
        new CalculatedDamageVar(ValueProp.Unblockable | ValueProp.Move)
            .WithMultiplier((card, target) =>
            {
                // With no target the bonus is 0; against an unblocked target it is half the
                // current CalculationBase, for example 6 for base 12 or 8 after upgrade, matching
                // the 1.5 times damage in OnPlay.
                if (target == null) return 0m;
                int baseDmg = (int)card.DynamicVars.CalculationBase.BaseValue;
                if (target.Block <= 0)
                {
                    return (decimal)baseDmg * 0.5m;
                }

                return 0m;
            })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [EVREVEL.Scripts.Keywords.MyKeywords.Mltx];

    public override CardAssetProfile AssetProfile =>
        new(
            PortraitPath: "res://EVREVEL/ui/cards/mlsj.png",
            // 代码端直接硬编码设置边框路径，主项目资源修改无效
            FramePath: GetFramePathByType()
        );

    private string GetFramePathByType()
    {
        return type switch
        {
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/attack.png" // 默认攻击边框/Default attack frame
        };
    }

    public Mlsj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    private void PlayShivVfx(Creature target)
    {
        // Scales the throw effect to three quarters, then places it in the combat effect container
        // when a combat room exists.
        var vfx = NShivThrowVfx.Create(Owner.Creature, target, new Color("88aaff"));
        if (vfx != null)
        {
            vfx.Scale = new Vector2(0.75f, 0.75f);
        }

        if (NCombatRoom.Instance is { } combatRoom)
        {
            combatRoom.CombatVfxContainer.AddChildSafely(vfx);
        }
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");

        // Plays the owner's cast animation before any effect, waiting out the character's cast
        // delay.
        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);

        var target = cardPlay.Target;
        // Block is captured before anything changes, because both the branch chosen and the amount
        // restored afterwards depend on this original value.
        bool targetHasBlock = target.Block > 0;
        int oldBlock = target.Block;

        PlayShivVfx(target);
        if (!targetHasBlock)
        {
            // 视觉特效：目标无防御时在自身位置生成气体冲击特效
            var creatureNode = NCombatRoom.Instance?.GetCreatureNode(Owner.Creature);
            if (creatureNode != null)
            {
                var gaseous = NGaseousImpactVfx.Create(creatureNode.VfxSpawnPosition, new Color("88aaff"));
                if (NCombatRoom.Instance is { } combatRoom)
                {
                    combatRoom.CombatVfxContainer.AddChildSafely(gaseous);
                }
            }
        }

        int baseDmg = _baseDamage;
        // The cast to int truncates toward zero; with base 12 the unblocked hit is 18, and with
        // the upgraded 16 it is 24.
        int outgoingDamage = targetHasBlock
            ? baseDmg
            : (int)(baseDmg * 1.5m);

        // 对方有防御 → 先移除全部防御, 再造成基础伤害; 对方无防御 → 直接造成 1.5 倍伤害
        if (targetHasBlock)
        {
            // Removing the full block first lets the base damage reach health instead of being
            // absorbed.
            await CreatureCmd.LoseBlock(choiceContext, target, oldBlock, null);
        }
        await DamageCmd
            .Attack(outgoingDamage)
            .FromCard(this, cardPlay)
            .Targeting(target)
            .WithHitFx("vfx/vfx_starry_impact", "88aaff")
            .Execute(choiceContext);

        // 目标存活时恢复其原有防御
        if (targetHasBlock && target.IsAlive)
        {
            // Gives back exactly the block captured before the attack, flagged Unpowered; a target
            // killed by the hit gets nothing back.
            await CreatureCmd.GainBlock(
                target, oldBlock, MegaCrit.Sts2.Core.ValueProps.ValueProp.Unpowered, cardPlay, false);
        }
    }

    protected override void OnUpgrade()
    {
        // Only the base changes; the 1.5 factor in OnPlay and the half-base preview bonus both
        // scale with it.
        _baseDamage += 4;
        DynamicVars.CalculationBase.BaseValue = _baseDamage;
    }
}
