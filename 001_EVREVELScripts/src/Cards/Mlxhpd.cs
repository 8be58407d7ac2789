/*
 * Declares a card with cost -1, Quest type and Status rarity that has no target, no dynamic
 * variables and no upgrades. It is hidden from the card library and excluded from combat and
 * modifier generation.
 */
using MegaCrit.Sts2.Core.Commands;
using MegaCrit.Sts2.Core.Entities.Cards;
using MegaCrit.Sts2.Core.GameActions.Multiplayer;
using MegaCrit.Sts2.Core.GameActions;
using MegaCrit.Sts2.Core.HoverTips;
using MegaCrit.Sts2.Core.Localization.DynamicVars;
using STS2RitsuLib.Interop.AutoRegistration;
using STS2RitsuLib.Scaffolding.Content;
using System.Collections.Generic;
using Godot;
using MegaCrit.Sts2.Core.Saves.Runs;
using EVREVEL.Scripts.Pools;

namespace EVREVEL.Scripts.Cards;

[RegisterCard(typeof(EvrevelCardPool))]
public class Mlxhpd : ModCardTemplate
{
    public override int MaxUpgradeLevel => 0;

    public override bool CanBeGeneratedInCombat => false;

    public override bool CanBeGeneratedByModifiers => false;
    protected override IEnumerable<DynamicVar> CanonicalVars => [];

    public override CardAssetProfile AssetProfile => new CardAssetProfile(
         PortraitPath: "res://EVREVEL/ui/cards/mlxhpd.png",
         FramePath: "res://EVREVEL/ui/kakuang/skill.png"
     );

    /// <summary>
    /// The false final argument is the shouldShowInCardLibrary flag that the other cards pass as a
    /// named constant.
    /// </summary>
    public Mlxhpd()
        : base(-1, CardType.Quest, CardRarity.Status, TargetType.None, false)
    {
    }
}
