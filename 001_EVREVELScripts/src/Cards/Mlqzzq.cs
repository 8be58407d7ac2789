/*
 * Defines a rare two-cost attack card whose damage scales with the owner's Mlyq power amount and
 * which grants max HP when the hit kills its target. The same formulas appear twice: once in the
 * computed card variables for text previews, and once in OnPlay for the real effect. Owning
 * Mlmllbnl doubles both damage and HP gain. Upgrading raises the damage percentage and drops
 * Retain.
 */
using Godot;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Scaffolding.Localization;
using STS2RitsuLib.Interop.AutoRegistration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlqzzq : ModCardTemplate
{
    private const int energyCost = 2;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// The upgrade cap is kept in a field rather than a constant so it can be changed through
    /// SetMaxUpgradeLevel and restored through SavedMaxUpgradeLevel.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// Damage is a percentage of the Mlyq amount, so 300 means three times that amount.
    /// </summary>
    private int _damageMultiplier = 300;

    private const float HpGainPercent = 0.1f;

    public Mlqzzq() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    /// <summary>
    /// Marked as a saved property so that a raised upgrade cap is kept with the run rather than
    /// reset to 1.
    /// </summary>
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
        new DynamicVar("EVREVEL-MLQZZQ-MANA-REWARD", 0m)
            .WithSharedTooltip("EVREVEL-MLQZZQ-EXTRA", "static_hover_tips"),
        new IntVar("DamageMultiplier", _damageMultiplier),
        ModCardVars.Computed(
            "DamagePreview",
            0m,
            (card, _) =>
            {
                var owner = card?.Owner?.Creature;
                if (owner is null) return 0m;
                var mlyqAmount = owner.GetPowerAmount<Mlyq>();
                // Integer division truncates the result: Mlyq 5 at 300 gives 15, and Mlyq 1 at 300
                // gives 3.
                var dmg = mlyqAmount * _damageMultiplier / 100;
                if (owner.HasPower<Mlmllbnl>()) dmg *= 2;
                return dmg;
            }),
        ModCardVars.Computed(
            "HpGain",
            0m,
            (card, target) =>
            {
                var owner = card?.Owner?.Creature;
                if (owner is null) return 0m;
                if (target is null) return 0m;
                // The cast truncates toward zero, so a target with 45 max HP gives 4, or 8 with
                // Mlmllbnl.
                var hp = (int)(target.MaxHp * HpGainPercent);
                if (owner.HasPower<Mlmllbnl>()) hp *= 2;
                return hp;
            })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx, CardKeyword.Retain];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.Static(StaticHoverTip.Retain),
        HoverTipFactory.FromPower<Mlmllbnl>()
    ];

    public override CardAssetProfile AssetProfile => new(
        CardImagePath: "res://EVREVEL/ui/cards/mlzq.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        // Because type is the constant Attack, this always returns the attack frame.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // The card targets AnyEnemy, so a play without a target is rejected before any animation
        // or damage happens.
        ArgumentNullException.ThrowIfNull(cardPlay.Target);
        var target = cardPlay.Target;

        // 计算伤害
        int mlyqAmount = Owner.Creature.GetPowerAmount<Mlyq>();
        bool hasMlmllbnl = Owner.Creature.HasPower<Mlmllbnl>();
        int damage = mlyqAmount * _damageMultiplier / 100;
        if (hasMlmllbnl) damage *= 2;

        // 计算生命值增加
        int hpGain = (int)(target.MaxHp * HpGainPercent);
        if (hasMlmllbnl) hpGain *= 2;

        // 动画
        await CreatureCmd.TriggerAnim(Owner.Creature, "yqact", Owner.Character.CastAnimDelay);

        // 斩击VFX
        var slashVfx = NShivThrowVfx.Create(Owner.Creature, target, new Color("ff69b4"));
        if (slashVfx is not null)
        {
            slashVfx.Scale = new Vector2(1.5f, 1.5f);
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(slashVfx);
        }

        // 造成伤害
        bool isFatal = target.Powers.All(p => p.ShouldOwnerDeathTriggerFatal());
        await CreatureCmd.Damage(choiceContext, target, damage, ValueProp.Move, Owner.Creature, this);

        // 检查是否击杀
        if (isFatal && target.IsDead)
        {
            // 粉色红边VFX
            if (hpGain > 0)
            {
                var vignetteVfx = NSmokyVignetteVfx.Create(new Color("ff69b4"), new Color("ff69b4"));
                if (vignetteVfx is not null)
                {
                    NRun.Instance?.GlobalUi.AddChildSafely(vignetteVfx);
                }
                await CreatureCmd.GainMaxHp(Owner.Creature, hpGain);
            }
        }
    }

    protected override void OnUpgrade()
    {
        // Each upgrade adds 100 percentage points, so Mlyq 7 deals 21 before the upgrade and 28
        // after. The variable is updated too so the text shows the new multiplier.
        _damageMultiplier += 100;
        DynamicVars["DamageMultiplier"].BaseValue = _damageMultiplier;
        RemoveKeyword(CardKeyword.Retain);
    }
}
