/*
 * Defines a one-energy power card that also charges a secondary mana cost and puts one of two
 * powers on its owner: Mlgm when not upgraded, Mlgm2 when upgraded. The two are kept apart. The
 * upgraded play removes any Mlgm before adding Mlgm2, and the plain play does nothing once Mlgm2
 * is present. Neither branch stacks, because a power is applied only when its current amount is
 * zero or less. The mana figure shown on the card drops by one per Mlxhtz stack on the owner, and
 * the upgrade ceiling is a saved property, so it survives a save and reload.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.CardPools;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.Saves.Runs;            
using STS2RitsuLib.Cards.DynamicVars;           
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Combat.SecondaryResources;  
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.DynamicVars;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlkglj : ModCardTemplate
{
    #region 参数

    private const int energyCost = 1; //精力消耗
    private const CardType type = CardType.Power;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseManaCost = 1; // 卡牌的魔能成本


    private const int BaseApplyAmount = 1;  
    private const int UpgradedApplyAmount = 1;
    /// <summary>
    /// Defaults to one upgrade; SavedMaxUpgradeLevel and SetMaxUpgradeLevel both write this field,
    /// and MaxUpgradeLevel reads it.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    #endregion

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

    protected override IEnumerable<DynamicVar> CanonicalVars => [
        ModCardVars.Computed(
            "ManaCost",                             // 固定键 "ManaCost"
            BaseManaCost,                           // 基础值（作为回退）
            (card, target) =>
            {
                var owner = card?.Owner?.Creature;
                // A card with no owner or creature counts as zero stacks and shows the full cost.
                // Example: BaseManaCost 1 with three Mlxhtz stacks gives 1 - 3 = -2, which
                // Math.Max clamps up to 0.
                int mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;
            
                // 叠数为1时成本为0
                return mlxhtzAmount > 0 ? Math.Max(0, BaseManaCost - mlxhtzAmount) : BaseManaCost;
            }),
        ModCardVars.Int("ApplyAmount", UpgradedApplyAmount)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Yqtx
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlkglj.png",
        FramePath: GetFramePathByType());
    
    private string GetFramePathByType() => type switch
    {
        CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
        _ => null
    };
    /// <summary>
    /// The tip follows IsUpgraded, so it names whichever power OnPlay will apply.
    /// </summary>
    protected override IEnumerable< IHoverTip > AdditionalHoverTips =>
        IsUpgraded
            ? [ HoverTipFactory.FromPower< Mlgm2 >() ]
            : [ HoverTipFactory.FromPower< Mlgm >() ];

    public Mlkglj() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        // Registers the mana cost as the card's secondary cost under ManaConstants.FullId, using
        // the base value regardless of any Mlxhtz stacks.
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    protected override async Task OnPlay(
        PlayerChoiceContext choiceContext,
        CardPlay cardPlay)
    {
        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            "cast",
            Owner.Character.CastAnimDelay);
        
        if (IsUpgraded)
        {
            // 升级后：替换为循环版
            var oldMlgm = Owner.Creature.Powers.OfType<Mlgm>().FirstOrDefault();
            if (oldMlgm != null)
            {
                await PowerCmd.Remove(oldMlgm);
            }

            // An existing Mlgm2 is left as it is, so replaying the upgraded card only clears Mlgm
            // and plays the animation.
            int currentMlgm2 = Owner.Creature.GetPowerAmount<Mlgm2>();
            if (currentMlgm2 <= 0)
            {
                await PowerCmd.Apply<Mlgm2>(
                    choiceContext,
                    Owner.Creature,
                    amount: UpgradedApplyAmount,
                    applier: Owner.Creature,
                    source: this);
            }
        }
        else
        {
            int currentMlgm2 = Owner.Creature.GetPowerAmount<Mlgm2>();
            if (currentMlgm2 > 0)
            {
                return; // 当前处于循环版状态，不叠加基础版
            }

            // Mlgm is not stacked either: a second play with Mlgm already present applies nothing
            // beyond the animation.
            int currentMlgm = Owner.Creature.GetPowerAmount<Mlgm>();
            if (currentMlgm <= 0)
            {
                await PowerCmd.Apply<Mlgm>(
                    choiceContext,
                    Owner.Creature,
                    amount: BaseApplyAmount,
                    applier: Owner.Creature,
                    source: this);
            }
        }
    }

    protected override void OnUpgrade()
    {


    }

}
