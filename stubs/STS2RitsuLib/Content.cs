// Replacement for the STS2RitsuLib mod framework: the content templates (cards, powers, relics, potions, events, monsters, encounters, pools), their asset profiles and the card var helpers.
using Godot;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Nodes.Combat;
using STS2RitsuLib.Cards.DynamicVars;
using STS2RitsuLib.Combat.SecondaryResources;

namespace STS2RitsuLib.Scaffolding.Content;

public enum CardVisualStyle { Default }

/// <summary>
/// A card's art: portrait, frame, overlay and the rest. Mods spell the same slot several ways
/// (PortraitPath, portraitPath, CardImagePath, ...); the resolved properties take the first one given.
/// </summary>
public record CardAssetProfile(
    string? PortraitPath = null,
    string? PicturedPreviewLargePath = null,
    string? FramePath = null,
    string? FrameMaterialPath = null,
    string? BannerTexturePath = null,
    string? BannerMaterialPath = null,
    string? OverlayPath = null,
    string? FrameOutlineTexturePath = null,
    string? FrameMaskTexturePath = null,
    string? PortraitMaterialPath = null,
    string? PictureMaterialPath = null,
    string? BannerTextTexturePath = null,
    string? BannerTextMaterialPath = null,
    string? OrbTexturePath = null,
    string? OrbFrameLayerTexturePath = null,
    string? OrbBackdropMaskTopPath = null,
    string? OrbPortraitLayerTexturePath = null,
    string? OrbSmallBorderPath = null,
    string? OrbLargeBorderPath = null,
    string? OrbUiMaterialPath = null,
    string? AttackOverPortraitPath = null,
    string? AttackBackgroundLargePath = null,
    string? PortraitBorderPath = null,
    string? IconTexturePath = null,
    string? BannerPath = null,
    string? EnergyIconPath = null,
    CardVisualStyle VisualStyle = CardVisualStyle.Default,
    string? OverlayScenePath = null,
    string? PortraitTextureAtlasAssetName = null,
    string? BetaPortraitPath = null,
    string? SmallPortraitPath = null,
    string? SmallPortraitTextureAtlasAssetName = null,
    string? FrameTextureAtlasAssetName = null,
    string? FramePortraitMaskPath = null,
    string? FramePortraitMaskMaterialPath = null,
    string? FramePortraitMaskTextureAtlasAssetName = null,
    string? EnergyIconMaterialPath = null,
    string? EnergyIconTextureAtlasAssetName = null,
    string? BannerTextureAtlasAssetName = null,
    string? PackedPortraitPath = null,
    string? FramePortraitPath = null,
    string? FramePortraitBgPath = null,
    string? PortraitArtPathCanBeNull = null,
    string? FrameEnergyCostPath = null,
    string? FrameEnergyCostAffordablePathCanBeNull = null,
    string? FrameStarCostPathCanBeNull = null,
    string? TextBannerPathCanBeNull = null,
    string? PortraitFrameBackgroundPath = null,
    string? PoolFramePath = null,
    string? AttackFramePath = null,
    string? NPortraitPath = null,
    string? TextEnergyCostPath = null,
    string? TextStarCostPath = null,
    string? EnergyIconGrayscalePath = null,
    string? EnergyIconTexture = null,
    string? EnergyIconInsufficientTexture = null,
    string? CardImagePath = null,
    string? portraitPath = null,
    string? framePath = null,
    string? overlayScenePath = null,
    string? portraitBackPath = null,
    string? frameMaterialPath = null,
    string? bannerPath = null)
{
    public string? ResolvedPortraitPath => PortraitPath ?? portraitPath ?? CardImagePath;

    public string? ResolvedFramePath => FramePath ?? framePath ?? FramePortraitPath ?? PoolFramePath ?? AttackFramePath ?? PortraitFrameBackgroundPath;

    public string? ResolvedOverlayScenePath => OverlayPath ?? OverlayScenePath ?? overlayScenePath;
}

public record PowerAssetProfile(
    string? IconPath = null,
    string? BigIconPath = null,
    string? IconAssetPath = null,
    string? BigIconAssetPath = null,
    string? PowerIconPath = null,
    string? BigPowerIconPath = null)
{
    public string? ResolvedIconPath => IconPath ?? IconAssetPath ?? PowerIconPath;
    public string? ResolvedBigIconPath => BigIconPath ?? BigIconAssetPath ?? BigPowerIconPath ?? ResolvedIconPath;
}

public record RelicAssetProfile(
    string? IconPath = null,
    string? IconOutlinePath = null,
    string? BigIconPath = null,
    string? PackedIconPath = null);

public record PotionAssetProfile(
    string? ImagePath = null,
    string? OutlinePath = null,
    string? imagePath = null,
    string? outlinePath = null)
{
    public string? ResolvedImagePath => ImagePath ?? imagePath;
}

/// <summary>An event's image (every spelling names the same portrait/background picture).</summary>
public record EventAssetProfile(
    string? BackgroundScenePath = null,
    string? Layout = null,
    string? Background = null,
    string? InitialPortraitPath = null)
{
    public string? ResolvedImagePath => BackgroundScenePath ?? Layout ?? Background ?? InitialPortraitPath;
}

public record MonsterAssetProfile(string? VisualsScenePath = null);

/// <summary>A card with framework art, extra hover tips, shared var tips and secondary costs.</summary>
public abstract class ModCardTemplate : CardModel
{
    protected ModCardTemplate(int canonicalEnergyCost, CardType type, CardRarity rarity, TargetType targetType, bool shouldShowInCardLibrary = true)
        : base(canonicalEnergyCost, type, rarity, targetType, shouldShowInCardLibrary) { }

    /// <summary>The named spelling with target/showInCardLibrary (parameters in another order keep it apart from the first).</summary>
    protected ModCardTemplate(TargetType target, int canonicalEnergyCost, CardType type, CardRarity rarity, bool showInCardLibrary)
        : base(canonicalEnergyCost, type, rarity, target, showInCardLibrary) { }

    /// <summary>The named spelling with baseCost.</summary>
    protected ModCardTemplate(bool showInCardLibrary, int baseCost, CardType type, CardRarity rarity, TargetType target)
        : base(baseCost, type, rarity, target, showInCardLibrary) { }

    public virtual CardAssetProfile AssetProfile => new();

    public override string PortraitPath => AssetProfile.ResolvedPortraitPath ?? string.Empty;

    public string? CustomFramePath => AssetProfile.ResolvedFramePath;

    protected virtual IEnumerable<IHoverTip> AdditionalHoverTips => [];

    protected override IEnumerable<IHoverTip> ExtraHoverTips =>
        [.. AdditionalHoverTips, .. SharedTooltips.For(DynamicVars.All)];

    /// <summary>This card's secondary resource costs.</summary>
    public SecondaryCostSet SecondaryCosts() => ((CardModel)this).SecondaryCosts();

    protected override void AfterCopied(AbstractModel original)
    {
        base.AfterCopied(original);
        SecondaryCostSet.CopyFor((CardModel)original, this);
        Models.Capabilities.CardCapabilityExtensions.CopyFor((CardModel)original, this);
    }
}

public abstract class ModPowerTemplate : PowerModel
{
    public virtual PowerAssetProfile AssetProfile => new();

    public string? IconPath => AssetProfile.ResolvedIconPath;

    protected virtual IEnumerable<IHoverTip> AdditionalHoverTips => [];

    protected override IEnumerable<IHoverTip> ExtraHoverTips => [.. AdditionalHoverTips, .. SharedTooltips.For(DynamicVars.All)];
}

public abstract class ModRelicTemplate : RelicModel
{
    public virtual RelicAssetProfile AssetProfile => new();

    public override string PackedIconPath => AssetProfile.PackedIconPath ?? AssetProfile.IconPath ?? string.Empty;
    protected override string PackedIconOutlinePath => AssetProfile.IconOutlinePath ?? PackedIconPath;
    protected override string BigIconPath => AssetProfile.BigIconPath ?? PackedIconPath;

    protected virtual IEnumerable<IHoverTip> AdditionalHoverTips => [];

    protected override IEnumerable<IHoverTip> ExtraHoverTips => [.. AdditionalHoverTips, .. SharedTooltips.For(DynamicVars.All)];
}

public abstract class ModPotionTemplate : PotionModel
{
    public virtual PotionAssetProfile AssetProfile => new();

    public string? ImagePath => AssetProfile.ResolvedImagePath;

    protected virtual IEnumerable<IHoverTip> AdditionalHoverTips => [];

    protected override IEnumerable<IHoverTip> ExtraHoverTips => [.. AdditionalHoverTips, .. SharedTooltips.For(DynamicVars.All)];
}

public abstract class ModEventTemplate : EventModel
{
    public virtual EventAssetProfile? AssetProfile => null;

    /// <summary>The localization key of an option on a later page: {entry}.pages.{page}.options.{option}.</summary>
    public string ModOptionKey(string pageKey, string optionKey) => $"{Id.Entry}.pages.{pageKey}.options.{optionKey}";
}

public abstract class ModMonsterTemplate : MonsterModel
{
    public virtual MonsterAssetProfile? AssetProfile => null;

    /// <summary>The monster's visuals node, or null to keep the host's own.</summary>
    protected virtual NCreatureVisuals? TryCreateCreatureVisuals() => null;

    public NCreatureVisuals? CreateCreatureVisuals() => TryCreateCreatureVisuals();
}

public abstract class ModEncounterTemplate : EncounterModel;

/// <summary>A card pool whose cards are the types registered into it.</summary>
public abstract class TypeListCardPoolModel : CardPoolModel;

public abstract class TypeListRelicPoolModel : RelicPoolModel;

public abstract class TypeListPotionPoolModel : PotionPoolModel;

/// <summary>A card var whose shown value is computed from the card and the target (a live preview).</summary>
public class ComputedDynamicVar(string name, decimal baseValue, Func<CardModel?, Creature?, decimal> calculator, decimal? minimum = null)
    : DynamicVar(name, baseValue)
{
    public override decimal PreviewValue(Creature? target)
    {
        var value = calculator(Owner as CardModel, target);
        return minimum is { } min ? Math.Max(min, value) : value;
    }
}

/// <summary>
/// Card var helpers. Computed takes the spellings mods write (key/name, defaultValue/baseValue/minimumValue,
/// dynamicValueCalculator/valueFunc/compute/calculator); named-only spellings keep distinct parameter orders.
/// </summary>
public static class ModCardVars
{
    public static DynamicVar Computed(string key, decimal baseValue, Func<CardModel?, Creature?, decimal> compute) =>
        new ComputedDynamicVar(key, baseValue, compute);

    public static DynamicVar Computed(string key, decimal defaultValue, Func<CardModel?, Creature?, decimal> dynamicValueCalculator, string? tooltipKey = null) =>
        new ComputedDynamicVar(key, defaultValue, dynamicValueCalculator);

    public static DynamicVar Computed(string key, decimal baseValue, Func<CardModel?, decimal> compute) =>
        new ComputedDynamicVar(key, baseValue, (card, _) => compute(card));

    public static DynamicVar Computed(Func<CardModel?, Creature?, decimal> valueFunc, string key, decimal baseValue) =>
        new ComputedDynamicVar(key, baseValue, valueFunc);

    public static DynamicVar Computed(decimal baseValue, string name, Func<CardModel?, Creature?, decimal> compute) =>
        new ComputedDynamicVar(name, baseValue, compute);

    public static DynamicVar Computed(string key, Func<CardModel?, Creature?, decimal> calculator, decimal minimumValue) =>
        new ComputedDynamicVar(key, minimumValue, calculator, minimumValue);

    public static DynamicVar Int(string name, int value) => new IntVar(name, value);
}
