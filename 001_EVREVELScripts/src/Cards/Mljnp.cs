/*
 * Declares a status card that cannot be upgraded, is hidden from the card library, and is never
 * generated in combat or by modifiers; it has a portrait and a skill frame but no dynamic values
 * or play behaviour.
 */
using System.Collections.Generic;
using EVREVEL.Scripts.Pools;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using EVREVEL.Scripts.Powers;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Registration adds it to EvrevelCardPool. The base call passes cost -1, Status rarity, no target,
/// and false for library display.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mljnp() : ModCardTemplate(-1, CardType.Skill, CardRarity.Status, TargetType.None, false)
{
    /// <summary>
    /// 0 means no upgrade is ever offered, unlike the other cards here, which read a saved cap.
    /// </summary>
    public override int MaxUpgradeLevel => 0;
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;

    /// <summary>
    /// Empty, so the card's description has no numeric variables to fill in.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: $"res://EVREVEL/ui/cards/mljnp.png",
        PicturedPreviewLargePath: null,
        FramePath: $"res://EVREVEL/ui/kakuang/skill.png",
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
}
