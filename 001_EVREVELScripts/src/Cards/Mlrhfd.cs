/*
 * Defines a mana-costing attack card that deals damage and applies the Mlgwrh power plus a
 * matching Strength reduction, doubling both when the owner holds at least 10 mana at play time.
 * The dynamic variables drive card-text previews: a mana cost lowered by Mlxhtz, a damage
 * multiplier and a strength-loss preview that switch on when the mana left after paying the cost
 * reaches that threshold. OnPlay reads the live mana total, picks the normal or doubled values,
 * attacks, then turns the Mlgwrh actually gained into negative Strength. OnUpgrade raises the base
 * fields and pushes them into the matching variables so previews and play agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.Nodes;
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
public class Mlrhfd : ModCardTemplate
{
    /// <summary>
    /// Persisted through SavedMaxUpgradeLevel and reported as MaxUpgradeLevel; defaults to a single
    /// upgrade.
    /// </summary>
    private int _maxUpgradeLevel = 1;

    /// <summary>
    /// Mutable because OnUpgrade raises both by 2; OnPlay reads these fields directly rather than
    /// the dynamic variables.
    /// </summary>
    private int _baseDamage = 5;
    private int _baseStrengthLoss = 5;

    private const int BaseManaCost = 2;
    /// <summary>
    /// Mana level at or above which both damage and strength loss are doubled.
    /// </summary>
    private const int DoubleThreshold = 10;

    private const int energyCost = 1;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Common;
    private const TargetType targetType = TargetType.AnyEnemy;
    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Lets the run save store and restore the upgrade cap held in _maxUpgradeLevel.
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

    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get
        {
            return new DynamicVar[]
            {
                ModCardVars.Computed(
                    "ManaCost",
                    BaseManaCost,
                    (card, target) =>
                    {
                        // Each Mlxhtz stack lowers the displayed mana cost by one, floored at
                        // zero: with 1 stack the cost shows 1, with 3 stacks it shows 0 rather
                        // than -1, and without an owner it shows the base 2.
                        var owner    = card?.Owner?.Creature;
                        int mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
                        return (decimal)(mlxhtzAmount > 0 ? System.Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost);
                    }),
                new DynamicVar("EVREVEL-MLRHFD-MANA-REWARD", 0m)
                    .WithSharedTooltip("EVREVEL-MLRHFD-EXTRA", "static_hover_tips"),
                new CalculationBaseVar((decimal)_baseDamage),
                new ExtraDamageVar((decimal)_baseDamage),
                new CalculatedDamageVar(ValueProp.Move)
                    .WithMultiplier((card, target) =>
                    {
                        // The multiplier is 1 only when the mana remaining after paying the cost
                        // reaches the threshold, which switches on the extra-damage preview; with
                        // no owner it is 0.
                        var owner = card?.Owner?.Creature;
                        if (owner == null) return 0m;

                        int mana = SecondaryResourceCmd.Get(owner.Player, ManaConstants.FullId);
                        int manaCost = BaseManaCost;
                        int mlxhtzAmount = owner.GetPowerAmount<Mlxhtz>();
                        if (mlxhtzAmount > 0)
                        {
                            manaCost = System.Math.Max(0, BaseManaCost - mlxhtzAmount);
                        }

                        // Example: 12 mana and no Mlxhtz leaves 10, giving 1; 11 mana leaves 9,
                        // giving 0.
                        int remainingMana = mana - manaCost;
                        return remainingMana >= DoubleThreshold ? 1m : 0m;
                    }),
                ModCardVars.Computed(
                    "StrengthLossPreview",
                    _baseStrengthLoss,
                    (card, target) =>
                    {
                        // Without an owner the preview falls back to the unscaled strength loss.
                        if (card?.Owner is null) return (decimal)_baseStrengthLoss;

                        int mana = SecondaryResourceCmd.Get(card.Owner, ManaConstants.FullId);
                        // Subtracts the base cost of 2, so with 12 mana and base 5 the preview
                        // shows 10, while with 11 mana it shows 5.
                        int remainingMana = mana - BaseManaCost;
                        return (decimal)(remainingMana >= DoubleThreshold ? _baseStrengthLoss * 2 : _baseStrengthLoss);
                    })
            };
        }
    }

    public override IEnumerable<CardKeyword> CanonicalKeywords => [EVREVEL.Scripts.Keywords.MyKeywords.Mltx];

    public override CardAssetProfile AssetProfile =>
        new(
            PortraitPath: "res://EVREVEL/ui/cards/mlrhfd.png",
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

    public Mlrhfd() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        // Attaches a secondary mana cost of 2 alongside the energy cost of 1.
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        ArgumentNullException.ThrowIfNull(cardPlay.Target, "cardPlay.Target");

        // The doubling check compares the mana total read here directly against the threshold.
        int currentMana = SecondaryResourceCmd.Get(Owner, ManaConstants.FullId);
        bool manaDoubled = currentMana >= DoubleThreshold;
        if (manaDoubled)
        {
            // The blue vignette only signals a doubled play, and it is added to the global UI only
            // when both the effect and the run node exist.
            var overlay = NSmokyVignetteVfx.Create(new Color("88aaff"), new Color("88aaff"));
            if (overlay != null && NRun.Instance is { } run)
            {
                run.GlobalUi.AddChildSafely(overlay);
            }
        }

        int baseDmg = _baseDamage;
        // Example: unupgraded, 5 damage and 5 strength loss become 10 and 10; after one upgrade, 7
        // and 7 become 14 and 14.
        int totalDmg = manaDoubled ? baseDmg * 2 : baseDmg;
        int strengthLossAmount = manaDoubled ? _baseStrengthLoss * 2 : _baseStrengthLoss;

        await DamageCmd
            .Attack(totalDmg)
            .FromCard(this, cardPlay)
            .Targeting(cardPlay.Target)
            .WithHitFx("vfx/vfx_starry_impact", "4444ff")
            .Execute(choiceContext);

        if (strengthLossAmount > 0)
        {
            // Measuring Mlgwrh before and after makes the Strength reduction equal to the stacks
            // the target actually received, so if the application is reduced or adds nothing, no
            // extra Strength is removed.
            int mlgwrhBefore = cardPlay.Target.GetPowerAmount<Mlgwrh>();
            await PowerCmd.Apply<Mlgwrh>(choiceContext, cardPlay.Target, strengthLossAmount, Owner.Creature, this);
            int mlgwrhAfter = cardPlay.Target.GetPowerAmount<Mlgwrh>();
            int mlgwrhAdded   = mlgwrhAfter - mlgwrhBefore;
            if (mlgwrhAdded > 0)
            {
                await PowerCmd.Apply<StrengthPower>(
                    choiceContext, cardPlay.Target, -mlgwrhAdded, Owner.Creature, this);
            }
        }
    }

    protected override void OnUpgrade()
    {
        _baseDamage += 2;
        // Keeps the previewed damage and strength loss in step with the raised fields that OnPlay
        // uses.
        DynamicVars.CalculationBase.BaseValue = _baseDamage;
        DynamicVars.ExtraDamage.BaseValue = _baseDamage;
        _baseStrengthLoss += 2;
        DynamicVars["StrengthLossPreview"].BaseValue = _baseStrengthLoss;
    }
}
