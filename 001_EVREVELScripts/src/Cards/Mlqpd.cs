/*
 * Defines a Status card of Status rarity that targets nothing, has no dynamic values and cannot be
 * upgraded. It is hidden from the card library and excluded from generation in combat and by
 * modifiers. It uses the skill frame with its own portrait and adds no play behavior.
 */
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.ValueProps;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Utils;
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Entities.Orbs;
using MegaCrit.Sts2.Core.Entities.Powers;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using EVREVEL.Scripts.Pools;
using EVREVEL.Scripts.Powers;
using STS2RitsuLib;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using STS2RitsuLib.Utils;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlqpd : ModCardTemplate
{
    /// <summary>
    /// Zero means no upgrades are allowed.
    /// </summary>
    public override int MaxUpgradeLevel => 0;

    /// <summary>
    /// Together these flags keep the card out of random generation during combat and by modifiers.
    /// </summary>
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;

    /// <summary>
    /// Empty, so the card text has no dynamic values to fill in.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars =>
    [
    ];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath:"res://EVREVEL/ui/cards/mlqpd.png",
        PortraitTextureAtlasAssetName: null,
        BetaPortraitPath: null,
        SmallPortraitPath: null,
        SmallPortraitTextureAtlasAssetName: null,
        FramePath: "res://EVREVEL/ui/kakuang/skill.png",
        FrameMaterialPath: null,
        FrameTextureAtlasAssetName: null,
        FramePortraitMaskPath: null,
        FramePortraitMaskMaterialPath: null,
        FramePortraitMaskTextureAtlasAssetName: null,
        EnergyIconPath: null,
        EnergyIconMaterialPath: null,
        EnergyIconTextureAtlasAssetName: null,
        BannerTexturePath: null,
        BannerTextureAtlasAssetName: null,
        BannerMaterialPath: null
    );

    /// <summary>
    /// Passes an energy cost of -1 to the base template, with Status type and rarity and no target;
    /// false hides the card from the card library.
    /// </summary>
    public Mlqpd() : base(-1, CardType.Status, CardRarity.Status,
        TargetType.None, false)
    {
    }
}
