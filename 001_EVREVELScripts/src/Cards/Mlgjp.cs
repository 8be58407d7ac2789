using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.Entities.Creatures;
using MegaCrit.Sts2.Core.Helpers;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.HoverTips.DynamicHoverTips;
using MegaCrit.Sts2.Core.Hooks;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using MegaCrit.Sts2.Core.Models.Characters;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

/// <summary>
/// Registered into EvrevelCardPool with Event rarity and showInCardLibrary false, so the card is
/// kept out of the card library and takes a cost of -1 rather than a normal energy cost.
/// </summary>
[RegisterCard(typeof(EvrevelCardPool))]
public class Mlgjp() : ModCardTemplate(
    baseCost: -1,
    type: CardType.Attack,
    rarity: CardRarity.Event,
    target: TargetType.None,
    showInCardLibrary: false)
{
    /// <summary>
    /// Zero upgrade levels means this card can never be upgraded.
    /// </summary>
    public override int MaxUpgradeLevel => 0;
    /// <summary>
    /// Blocks creation of this card during combat.
    /// </summary>
    public override bool CanBeGeneratedInCombat => false;
    public override bool CanBeGeneratedByModifiers => false;

    /// <summary>
    /// No dynamic variables, so the card text has no numbers to fill in.
    /// </summary>
    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    public override CardAssetProfile AssetProfile => new(
        PortraitPath: "res://EVREVEL/ui/cards/mlgjp.png",
        PortraitFrameBackgroundPath: "res://EVREVEL/ui/kakuang/attack.png");
}
