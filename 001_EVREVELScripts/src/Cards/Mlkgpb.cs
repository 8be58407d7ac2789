/*
 * Defines a one-energy skill card with a secondary mana cost of BaseManaCost. Playing it applies
 * stacks of Mlgcjz to its owner and then triggers the cast animation. The stack count lives in the
 * Bsjs dynamic var, which is seeded from _applyAmount and raised by two on each upgrade, and
 * OnPlay reads the count back from that var. The card cannot be played while any card in the
 * owner's hand carries the Mlcf keyword. The mana figure shown on the card drops by one per Mlxhtz
 * stack on the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.DynamicVars;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlkgpb : ModCardTemplate
{
    #region 参数

    private const int energyCost = 1; // 卡牌的精力成本
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseManaCost = 4; // 卡牌的魔能成本
    /// <summary>
    /// Saved through SavedMaxUpgradeLevel, so a raised ceiling survives reloading.
    /// </summary>
    private int _maxUpgradeLevel = 1;
    /// <summary>
    /// Starts at 3, and each OnUpgrade adds 2, so one upgrade gives 5; if MaxUpgradeLevel has been
    /// raised, a second upgrade gives 7.
    /// </summary>
    private int _applyAmount = 3;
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

    /// <summary>
    /// Cost 4 comes from BaseManaCost here, in the fallback, and in the constructor, so changing
    /// the constant changes all of them.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        ModCardVars.Computed(
            "ManaCost",                           // 固定为法力原语契约键
            BaseManaCost, // 回退基础值
            compute:(card, target) =>
            {
                var owner = card?.Owner?.Creature;
                int mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() 
                                  ?? 0;

                // Example: base cost 4 with three Mlxhtz stacks shows 1; with five stacks, 4 - 5 =
                // -1 is clamped to 0.
                return mlxhtzAmount > 0 ? 
                    Math.Max(0, BaseManaCost - mlxhtzAmount) : 
                    BaseManaCost;
            }),
        new DynamicVar("EVREVEL-MLKGPB-MANA-REWARD", 0M).WithSharedTooltip("EVREVEL-MLKGPB-EXTRA", "static_hover_tips"),
        new BsjsVar((decimal)_applyAmount),
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Mltx,
        MyKeywords.MlJx,
        
    ];

    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
    [
        HoverTipFactory.FromPower<Mlgcjz>()
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlkgpb.png",
        FramePath: GetFramePathByType());
    
    private string GetFramePathByType() => type switch
    {
        CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
        _ => null
    };

    protected override bool IsPlayable
    {
        get
        {
            if (!base.IsPlayable)
                return false;

            // Only the hand is checked, using each card's CanonicalKeywords list; a single Mlcf
            // card anywhere in hand blocks play.
            var mlcfInHandCount = PileType.Hand.GetPile(Owner).Cards
                .Count(card => card.CanonicalKeywords != null &&
                               card.CanonicalKeywords.Contains(MyKeywords.Mlcf));
            if (mlcfInHandCount > 0)
                return false;

            return true;
        }
    }

    public Mlkgpb() : base(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
    {
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    protected override async Task OnPlay(
        PlayerChoiceContext choiceContext,
        CardPlay cardPlay)
    {
        
        // The amount comes from the var key "EVREVEL-Bsjs", which BsjsVar must register under exactly
        // that name. The decimal value is truncated to int.
        var applyAmount =  (int)DynamicVars["EVREVEL-Bsjs"].BaseValue;

        // The power is applied before the cast animation is triggered, the reverse of the order
        // Mlkglj uses.
        await PowerCmd.Apply<Mlgcjz>(
            choiceContext,
            Owner.Creature,
            amount: applyAmount,
            applier: Owner.Creature,
            source: this);
            
        await CreatureCmd.TriggerAnim(
            Owner.Creature,
            "cast",
            Owner.Character.CastAnimDelay);

    }
        protected override void OnUpgrade()
    {
        _applyAmount += 2;
        // Writing the new total into the var keeps the number shown on the card equal to the
        // amount OnPlay reads.
        DynamicVars["EVREVEL-Bsjs"].BaseValue = (decimal)_applyAmount;

    }

}
