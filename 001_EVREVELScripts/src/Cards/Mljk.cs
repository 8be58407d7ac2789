/*
 * Defines a rare 3-cost skill that targets its owner. When played, it applies CurseGain (4) stacks
 * of Mlyq to the owner. It then collects every card with the Mlcf keyword from the hand (other
 * than itself) and from the draw pile, exhausts them, and gives back one energy and one draw per
 * exhausted card. Upgrading lowers the cost by one and adds Exhaust. The upgrade cap is a saved
 * field that other code can change through SetMaxUpgradeLevel, so a changed cap survives a save
 * and reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.DynamicVars;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Saves.Runs;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
[RequireEpoch(typeof(EVREVELBossEpoch))]
public class Mljk() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 3;

    private const CardType type = CardType.Skill;

    private const CardRarity rarity = CardRarity.Rare;

    private const TargetType targetType = TargetType.Self;

    private const bool shouldShowInCardLibrary = true;

    /// <summary>
    /// Both CanonicalVars and OnPlay use this constant, so the number shown on the card always
    /// equals the stacks applied.
    /// </summary>
    private const int CurseGain = 4;

    /// <summary>
    /// Saved mirror of _maxUpgradeLevel. Loading a save writes through the setter, which restores
    /// any cap set by SetMaxUpgradeLevel.
    /// </summary>
    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    private int _maxUpgradeLevel = 1;

    /// <summary>
    /// Starts at 1, so one upgrade is allowed unless SetMaxUpgradeLevel or a loaded save changes
    /// it.
    /// </summary>
    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    protected override IEnumerable<DynamicVar> CanonicalVars => 
    [
        new YqxhVar(CurseGain)
    ];

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Yqtx];

    protected override bool IsPlayable => base.IsPlayable;

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: $"res://EVREVEL/ui/cards/mljk.png",
        PicturedPreviewLargePath: null,
        FramePath: GetFramePathByType(),
        FrameMaterialPath: null,
        BannerTexturePath: null,
        BannerMaterialPath: null,
        OverlayPath: null,
        FrameOutlineTexturePath: null,
        FrameMaskTexturePath: null,
        PortraitMaterialPath: null,
        PictureMaterialPath: null,
        BannerTextTexturePath: null,
        BannerTextMaterialPath: null,
        OrbTexturePath: null,
        OrbFrameLayerTexturePath: null,
        OrbBackdropMaskTopPath: null,
        OrbPortraitLayerTexturePath: null,
        OrbSmallBorderPath: null,
        OrbLargeBorderPath: null,
        OrbUiMaterialPath: null,
        AttackOverPortraitPath: null,
        AttackBackgroundLargePath: null,
        VisualStyle: CardVisualStyle.Default
    );

    private string GetFramePathByType()
    {
        // type is the constant Skill, so this always returns the skill frame. The other arms only
        // matter if that constant changes.
        return type switch
        {
            CardType.Attack => $"res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => $"res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => $"res://EVREVEL/ui/kakuang/power.png",
            _ => $"res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    /// <summary>
    /// Runs when the play is queued, before OnPlay. It plays the owner's "yqact" animation after
    /// the character's cast delay.
    /// </summary>
    public override async Task OnEnqueuePlayVfx(MegaCrit.Sts2.Core.Entities.Creatures.Creature? target)
    {
        await CreatureCmd.TriggerAnim(Owner.Creature, "yqact", Owner.Character.CastAnimDelay);
    }

    // 原始出牌
    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        // 给予怨气
        await PowerCmd.Apply<Mlyq>(choiceContext, Owner.Creature, CurseGain, Owner.Creature, this);

        var handCards = PileType.Hand.GetPile(Owner).Cards;
        var drawCards = PileType.Draw.GetPile(Owner).Cards;

        // 获取所有手牌和抽牌堆中拥有镜影闭锁的牌
        var allMlcfCards = new List<CardModel>();
        // Matches are copied into a list before any exhaust starts, so the loop below never
        // iterates over a pile that exhausting is changing. Hand matches come first, then
        // draw-pile matches, each in pile order. Only the hand filter skips this card.
        allMlcfCards.AddRange(handCards.Where(card => card != this && card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
        allMlcfCards.AddRange(drawCards.Where(card => card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));

        var exhaustedCount = allMlcfCards.Count;

        // 消耗所有包含镜影闭锁关键字的牌
        foreach (var card in allMlcfCards)
        {
            await CardCmd.Exhaust(choiceContext, card);
        }

        // 如果成功消耗了至少一张牌，每张牌获得1点能量并抽1牌
        if (exhaustedCount > 0)
        {
            // Runs after all exhausts, so cards just exhausted from the draw pile can no longer be
            // drawn. Example: two matches in hand and one in the draw pile give 3 energy and 3
            // draws. With no matches, nothing is gained.
            await PlayerCmd.GainEnergy(exhaustedCount, Owner);
            await CardPileCmd.Draw(choiceContext, exhaustedCount, Owner);
        }
    }

    // 淬炼
    protected override void OnUpgrade()
    {
        // 3费→2费
        if (EnergyCost.Canonical > 0)
        {
            // The check above keeps a cost already at 0 from going below zero. From the base cost
            // of 3, this gives 2.
            EnergyCost.UpgradeBy(-1);
        }

        // 增加消耗
        AddKeyword(CardKeyword.Exhaust);
    }
}
