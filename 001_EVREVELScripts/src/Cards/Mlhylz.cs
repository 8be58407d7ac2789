/*
 * Defines a self-targeted skill card that costs 3 energy plus 5 of the mana secondary resource
 * and, when played, shuffles random attack cards from EvrevelCardPool that carry the Mltx keyword
 * into the owner's draw pile. The number generated lives in the Cards dynamic variable: OnPlay
 * reads it and OnUpgrade raises it, so an upgrade adds one more card and also upgrades every
 * generated card. A computed ManaCost variable reports the mana figure reduced by the owner's
 * Mlxhtz amount. The upgrade cap is a saved, settable field rather than a constant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Factories;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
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
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELEliteEpoch))]
public class Mlhylz : ModCardTemplate
{
    private const int energyCost = 3;
    private const CardType type = CardType.Skill;
    private const CardRarity rarity = CardRarity.Uncommon;
    private const TargetType targetType = TargetType.Self;
    private const bool shouldShowInCardLibrary = true;
    private const int BaseManaCost = 5;


    /// <summary>
    /// Persisted through SavedProperty and backed by the same field that MaxUpgradeLevel returns,
    /// so a cap raised with SetMaxUpgradeLevel survives a save and reload.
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

    private int _maxUpgradeLevel = 1;
    private int _cardsToGenerate = 3;
    public Mlhylz() : base(
        energyCost,
        type,
        rarity,
        targetType,
        shouldShowInCardLibrary
    )
    {
        // Registers the secondary mana cost of 5 next to the 3 energy passed to the base
        // constructor.
        this.SecondaryCosts().Set(ManaConstants.FullId, BaseManaCost);
    }

    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
        new CardsVar(_cardsToGenerate),
        ModCardVars.Computed(
            "ManaCost",
            BaseManaCost,
            (card, target) =>
            {
                // Null-conditional access lets this run with no card, owner or creature, and falls
                // back to the full base cost.
                var owner = card?.Owner?.Creature;
                var mlxhtzAmount = owner?.GetPowerAmount<Mlxhtz>() ?? 0;

                // Subtracts the Mlxhtz amount and floors the result at 0: with 2 stacks it gives
                // 3, and with 7 stacks it gives 0.
                return mlxhtzAmount > 0
                    ? Math.Max(0, BaseManaCost - mlxhtzAmount)
                    : BaseManaCost;
            })
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mltx];
    int GetCardsToGenerate()
    {
        // Reads the dynamic variable rather than _cardsToGenerate, so the count matches the value
        // shown on the card: 3, or 4 after an upgrade.
        return (int)DynamicVars.Cards.BaseValue;
    }
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var cardsToGenerate = GetCardsToGenerate();

        // 从 EvrevelCardPool 中筛选出带 Mltx 关键词的攻击牌
        var mlPool = ModelDb.CardPool<EvrevelCardPool>();
        // Keeps only unlocked cards that are attacks and list Mltx among their canonical keywords;
        // null keyword lists are skipped rather than throwing.
        var availableCards = mlPool.GetUnlockedCards(Owner.UnlockState, Owner.RunState.CardMultiplayerConstraint)
        .Where(c => c.Type == CardType.Attack && c.CanonicalKeywords != null && c.CanonicalKeywords.Contains(MyKeywords.Mltx))
        .ToList();

        // When no card qualifies, the play ends with nothing generated, but the costs are still
        // spent.
        if (availableCards.Count == 0)
        {
            return;
        }

        // 随机生成指定数量的卡牌
        var generatedCards = CardFactory.GetForCombat(
            Owner,
            availableCards,
            cardsToGenerate,
            Owner.RunState.Rng.CombatCardGeneration);

        // 依次将这些卡牌加入玩家当前战斗的抽牌堆
        foreach (var card in generatedCards)
        {
            // Generated cards copy this card's upgraded state one for one.
            if (IsUpgraded)
            {
                CardCmd.Upgrade(card, CardPreviewStyle.HorizontalLayout);
            }

            // Makes each generated card cost nothing for the rest of this combat.
            card.SetToFreeThisCombat();
            // 在抽牌堆随机位置添加卡牌
            CardCmd.PreviewCardPileAdd(await CardPileCmd.AddGeneratedCardToCombat(card, PileType.Draw, Owner, CardPilePosition.Random));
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
        // Bumps the field and writes it back into the Cards variable, since CanonicalVars only
        // copied the field's value when it was built.
        _cardsToGenerate++;
        DynamicVars.Cards.BaseValue = _cardsToGenerate;
        // 费用减少1点
        if (EnergyCost.Canonical > 0)
        {
            // The guard keeps the cost from dropping below zero; from the canonical 3 it becomes
            // 2.
            EnergyCost.UpgradeBy(-1);
        }
    }


    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlhylz.png",
        FramePath: GetFramePathByType()
    );

    private string GetFramePathByType()
    {
        // Switches on the constant type, which is Skill here, so this always returns the skill
        // frame.
        return type switch
        {
            CardType.Attack => "res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => "res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => "res://EVREVEL/ui/kakuang/power.png",
            _ => "res://EVREVEL/ui/kakuang/skill.png"
        };
    }
}
