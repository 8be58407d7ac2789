/*
 * Defines a rare X-cost attack that hits all enemies. Playing it first resolves X from the energy
 * spent. When X is above zero, it shows orange line and vignette effects and plays a whirlwind
 * sound. It then deals X hits of the card's base damage and exhausts up to twice X cards with the
 * Mlcf keyword from the hand and draw pile. Upgrading raises the base damage from 3 to 5. As in
 * the other cards here, the upgrade cap is a saved field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVREVEL.Scripts.Keywords;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using EVREVEL.Scripts.Timeline;
using Godot;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Vfx;
using MegaCrit.Sts2.Core.Nodes;
using MegaCrit.Sts2.Core.Settings;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Saves;
using MegaCrit.Sts2.Core.Saves.Runs;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mljrfb() : ModCardTemplate(energyCost, type, rarity, targetType, shouldShowInCardLibrary)
{
    private const int energyCost = 0;
    private const CardType type = CardType.Attack;
    private const CardRarity rarity = CardRarity.Rare;
    private const TargetType targetType = TargetType.AllEnemies;
    private const bool shouldShowInCardLibrary = true;

    private const int BaseDamage = 3;

    [SavedProperty]
    public int SavedMaxUpgradeLevel
    {
        get => _maxUpgradeLevel;
        set => _maxUpgradeLevel = value;
    }

    private int _maxUpgradeLevel = 1;

    public override int MaxUpgradeLevel => _maxUpgradeLevel;

    public void SetMaxUpgradeLevel(int value)
    {
        _maxUpgradeLevel = value;
    }

    /// <summary>
    /// Marks the cost as X, which is why OnPlay reads ResolveEnergyXValue instead of a fixed cost.
    /// </summary>
    protected override bool HasEnergyCostX => true;

    protected override IEnumerable<DynamicVar> CanonicalVars
    {
        get
        {
            var vars = new List<DynamicVar>();
            // The 3 set here is what GetActualDamage reads and what OnUpgrade raises.
            vars.Add(new DamageVar(BaseDamage, ValueProp.Move));
            return vars;
        }
    }

    public override IEnumerable<CardKeyword> CanonicalKeywords => [MyKeywords.Mlfl];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: $"res://EVREVEL/ui/cards/mljrfb.png",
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
        return type switch
        {
            CardType.Attack => $"res://EVREVEL/ui/kakuang/attack.png",
            CardType.Skill => $"res://EVREVEL/ui/kakuang/skill.png",
            CardType.Power => $"res://EVREVEL/ui/kakuang/power.png",
            _ => $"res://EVREVEL/ui/kakuang/skill.png"
        };
    }

    /// <summary>
    /// Reads the var's BaseValue and truncates it to int, so it returns 3 before an upgrade and 5
    /// after one.
    /// </summary>
    private int GetActualDamage()
    {
        return (int)DynamicVars.Damage.BaseValue;
    }

    protected override async Task OnPlay(PlayerChoiceContext choiceContext, CardPlay cardPlay)
    {
        var energyX = ResolveEnergyXValue();

        // X 段伤害
        var hitCount = energyX;

        // Effects are skipped when X is 0. The line effect lasts 0.8 s plus a per-hit time,
        // counting at most 8 hits. Example: X = 3 in normal mode gives 0.8 + 3 × 0.3 = 1.7 s, and
        // X = 12 in fast mode gives 0.8 + 8 × 0.2 = 2.4 s.
        if (energyX > 0)
        {
            var brimstoneColor = new Godot.Color("FF8C00");
            double secondsPerHit = SaveManager.Instance.PrefsSave.FastMode == FastModeType.Fast ? 0.2 : 0.3;
            // Because of the null-conditional calls, the visuals are skipped when no combat room
            // or run node exists.
            NCombatRoom.Instance?.CombatVfxContainer.AddChildSafely(
                NHorizontalLinesVfx.Create(brimstoneColor, 0.8 + Mathf.Min(8, energyX) * secondsPerHit, true));
            SfxCmd.Play("event:/sfx/characters/ironclad/ironclad_whirlwind", 1f);
            NRun.Instance?.GlobalUi.AddChildSafely(NSmokyVignetteVfx.Create(brimstoneColor, brimstoneColor));
        }

        await CreatureCmd.TriggerAnim(Owner.Creature, "cast", Owner.Character.CastAnimDelay);

        var actualDamage = GetActualDamage();

        // CombatState is needed to target all opponents. Without it no damage is dealt, but the
        // exhaust step below still runs.
        if (CombatState != null)
        {
            // X 段伤害
            await DamageCmd.Attack(actualDamage)
                .WithHitCount(hitCount)
                .FromCard(this, cardPlay)
                .TargetingAllOpponents(CombatState)
                .WithHitFx("vfx/vfx_giant_horizontal_slash")
                .Execute(choiceContext);
        }

        // X * 2 消耗手牌和抽牌堆的镜影闭锁牌
        var consumeCount = energyX * 2;
        // ToList takes a snapshot of both piles, so exhausting inside the loop does not change the
        // sequences being filtered.
        var handCards = PileType.Hand.GetPile(Owner).Cards.ToList();
        var drawCards = PileType.Draw.GetPile(Owner).Cards.ToList();
        var allMlcfCards = new List<CardModel>();
        allMlcfCards.AddRange(handCards.Where(card => card != this && card.CanonicalKeywords != null &&
                                                       card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));
        allMlcfCards.AddRange(drawCards.Where(card =>
            card.CanonicalKeywords != null && card.CanonicalKeywords.Contains(MyKeywords.Mlcf)));

        var exhaustedCount = 0;
        foreach (var card in allMlcfCards)
        {
            // The limit is checked before each exhaust, so at most consumeCount cards are
            // exhausted, hand matches first. Example: X = 2 allows 4; with 3 hand matches and 5
            // draw-pile matches, all 3 from the hand and the first draw-pile match are exhausted.
            // X = 0 exhausts nothing.
            if (exhaustedCount >= consumeCount) break;
            await CardCmd.Exhaust(choiceContext, card);
            exhaustedCount++;
        }
    }

    // 淬炼
    protected override void OnUpgrade()
    {
        // Raises the damage from 3 to 5. With the default cap of one upgrade, this applies once.
        DynamicVars.Damage.UpgradeValueBy(2);
    }
}
