/*
 * A rare, 3-energy, self-targeted power card that does nothing outside combat. When played it runs
 * the cast animation and applies one stack of Csedxtpower, or Csedxtpower2 if upgraded, unless the
 * owner already has that power. It then transforms every transformable draw- and discard-pile card
 * with the Cspy or Mlcf keyword into a random card from five base character pools. Each
 * transformed card is made free for the combat and is upgraded when this card is upgraded. One
 * Cszz card per successful transform is added to the draw pile at a random position.
 */
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Cards;
using MegaCrit.Sts2.Core.Models.CardPools;
using MegaCrit.Sts2.Core.Models.Powers;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using STS2RitsuLib.Interop.AutoRegistration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Nodes.CommonUi;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Csedxt() : ModCardTemplate(EnergyCostValue, CardType.Power, CardRarity.Rare, TargetType.Self, true)
{
    /// <summary>
    /// Passed through the primary constructor to the template, so it is the card's base energy
    /// cost.
    /// </summary>
    private const int EnergyCostValue = 3;
    
    // Max upgrade level - simpler implementation using SetMaxUpgradeLevel
    private int _maxUpgradeLevel = 1; // 默认最大升级次数为1
    
    /// <summary>
    /// Reads and writes the same field that MaxUpgradeLevel returns and SetMaxUpgradeLevel changes,
    /// so a value restored through this property takes effect at once.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }
    
    public override int MaxUpgradeLevel => _maxUpgradeLevel;
    
    /// <summary>
    /// There is no range check, so zero or negative values go straight through to MaxUpgradeLevel.
    /// </summary>
    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }
    
    /// <summary>
    /// The power tooltip follows IsUpgraded, so it always matches the power that
    /// ApplyCorruptedFormPower chooses.
    /// </summary>
    protected override IEnumerable<IHoverTip> AdditionalHoverTips =>
        [
            HoverTipFactory.FromCard<Cszz>(),
            IsUpgraded
                ? HoverTipFactory.FromPower<Csedxtpower2>()
                : HoverTipFactory.FromPower<Csedxtpower>()
        ];

    protected override IEnumerable<DynamicVar> CanonicalVars =>
        [
            new EdbhVar(1m)
        ];

    public override IEnumerable<CardKeyword> CanonicalKeywords =>
    [
        MyKeywords.Cspy
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/csedxt.png",
        FramePath: "res://EVREVEL/ui/kakuang/power.png",
        OverlayScenePath: "res://EVREVEL/scenes/cards/overlays/cspy.tscn"
    );

    /// <summary>
    /// Steps run in order: animation, then the power, then the transforms. The null check also
    /// protects TransformCorruptedAndTentacleCards, which creates Cszz cards through CombatState.
    /// </summary>
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        if (CombatState == null)
            return;

        await CreatureCmd.TriggerAnim(Owner.Creature, "Cast", Owner.Character.CastAnimDelay);

        // Apply Csedxt power based on card upgrade status
        await ApplyCorruptedFormPower(choiceContext);

        // Transform all cspy and mlcf cards in draw pile and discard pile
        await TransformCorruptedAndTentacleCards();
    }

    /// <summary>
    /// A power is applied only when its current amount is zero or less, so replaying the card never
    /// raises it above the first stack of 1. The two versions are checked separately, so owning
    /// Csedxtpower does not block Csedxtpower2.
    /// </summary>
    private async Task ApplyCorruptedFormPower(PlayerChoiceContext choiceContext)
    {
        // 应用普通版或升级版Power
        if (IsUpgraded)
        {
            // 升级版：已拥有该Power时不再重复获得
            if (Owner.Creature.GetPowerAmount<Csedxtpower2>() <= 0)
            {
                await PowerCmd.Apply<Csedxtpower2>(choiceContext, Owner.Creature, 1m, Owner.Creature, this);
            }
        }
        else
        {
            // 普通版：已拥有该Power时不再重复获得
            if (Owner.Creature.GetPowerAmount<Csedxtpower>() <= 0)
            {
                await PowerCmd.Apply<Csedxtpower>(choiceContext, Owner.Creature, 1m, Owner.Creature, this);
            }
        }
    }

    private async Task TransformCorruptedAndTentacleCards()
    {
        // 获取抽牌堆和弃牌堆中所有有cspy或mlcf关键词的牌作为变化目标
        var allPiles = PileType.Draw.GetPile(Owner).Cards.Concat(PileType.Discard.GetPile(Owner).Cards);
        // The targets are put into a list before any transform runs, so changes to the piles
        // during CardCmd.Transform cannot affect which cards are picked.
        var targets = allPiles
            .Where(card => card.IsTransformable &&
                          (HasKeyword(card, MyKeywords.Cspy) || HasKeyword(card, MyKeywords.Mlcf)))
            .ToList();

        // Both early returns also mean that no Cszz cards are added.
        if (targets.Count == 0)
        {
            return;
        }

        // 获取转变选项：基础角色的卡牌池，排除cspy牌
        var transformOptions = GetBaseClassTransformOptions().ToList();

        if (transformOptions.Count == 0)
        {
            return;
        }

        // Each target draws its replacement on its own from the combat card-generation RNG, so two
        // targets can get the same card. For example, 3 targets make 3 NextItem calls.
        var rng = Owner.RunState.Rng.CombatCardGeneration;
        var transformations = targets.Select(card =>
        {
            var replacement = rng.NextItem(transformOptions)!;
            // The replacement is created in the CardScope of the card it replaces.
            var replacementCard = card.CardScope!.CreateCard(replacement, Owner);
            return new CardTransformation(card, replacementCard);
        }).ToList();

        var results = (await CardCmd.Transform(transformations)).ToList();

        // Set transformed cards to cost 0 for this combat, and upgrade them if this card is upgraded
        foreach (var result in results)
        {
            // Failed transforms are skipped here and are also left out of the Cszz count below.
            if (!result.success)
            {
                continue;
            }
            if (IsUpgraded)
            {
                CardCmd.Upgrade(result.cardAdded);
            }
            result.cardAdded.SetToFreeThisCombat();
        }

        // Add 猩红自触手 cards to the draw pile based on number of transformed cards
        var transformedCount = results.Count(result => result.success);

        if (transformedCount > 0)
        {
            var cszzCards = new List<CardModel>();
            for (int i = 0; i < transformedCount; i++)
            {
                cszzCards.Add(CombatState.CreateCard<Cszz>(Owner));
            }
            await CardPileCmd.AddGeneratedCardsToCombat(cszzCards, PileType.Draw, Owner, CardPilePosition.Random);
        }
    }

    /// <summary>
    /// Combines the unlocked cards of the five pools under the run's multiplayer constraint. It
    /// keeps only cards that can be generated in combat, drops Basic, Ancient and Cspy-keyword
    /// cards, and removes duplicate entries with Distinct.
    /// </summary>
    private IEnumerable<CardModel> GetBaseClassTransformOptions()
    {
        var allCards = ModelDb.CardPool<IroncladCardPool>().GetUnlockedCards(Owner.UnlockState, Owner.RunState.CardMultiplayerConstraint)
            .Concat(ModelDb.CardPool<SilentCardPool>().GetUnlockedCards(Owner.UnlockState, Owner.RunState.CardMultiplayerConstraint))
            .Concat(ModelDb.CardPool<RegentCardPool>().GetUnlockedCards(Owner.UnlockState, Owner.RunState.CardMultiplayerConstraint))
            .Concat(ModelDb.CardPool<NecrobinderCardPool>().GetUnlockedCards(Owner.UnlockState, Owner.RunState.CardMultiplayerConstraint))
            .Concat(ModelDb.CardPool<DefectCardPool>().GetUnlockedCards(Owner.UnlockState, Owner.RunState.CardMultiplayerConstraint));

        return allCards
            .Where(card => card.CanBeGeneratedInCombat)
            .Where(card => card.Rarity != CardRarity.Basic && card.Rarity != CardRarity.Ancient)
            .Where(card => !HasKeyword(card, MyKeywords.Cspy)) // 排除cspy牌
            .Distinct()
            .ToList();
    }
    
    // 关键词检测 - 只检查实际关键词
    private static bool HasKeyword(CardModel card, CardKeyword keyword)
    {
        // 只检查CanonicalKeywords和Keywords（实际关键词）
        if (card.CanonicalKeywords?.Contains(keyword) == true || card.Keywords?.Contains(keyword) == true)
            return true;
            
        return false;
    }
}
